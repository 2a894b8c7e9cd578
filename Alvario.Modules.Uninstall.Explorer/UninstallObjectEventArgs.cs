/*
 * Carries the data for one uninstall progress event: a session id, the process state and the
 * program, plus either an object state with an optional message, or leftover details. Each of the
 * four constructors fills only its own subset of properties, and the rest keep their defaults, so
 * handlers should read only the fields that match the kind of event.
 */
using Alvario.Infrastructure.Uninstall.Interfaces;
using System;
using System.Collections.Generic;

namespace Alvario.Modules.Uninstall.Explorer
{
    public class UninstallObjectEventArgs : EventArgs
    {
        /// <summary>
        /// Program-level report: the leftover properties stay null or at their enum default, and
        /// MessageInfo is null.
        /// </summary>
        public UninstallObjectEventArgs(int sessionId, UninstallProcessState processState, IInstalledProgramModel installedProgramModel, UninstallObjectState objectState)
        {
            ProcessState = processState;
            InstalledProgramModel = installedProgramModel;
            ObjectState = objectState;
            SessionId = sessionId;
        }

        /// <summary>
        /// Same as the first constructor, but also stores a message text for the event.
        /// </summary>
        public UninstallObjectEventArgs(int sessionId, UninstallProcessState processState, IInstalledProgramModel installedProgramModel, UninstallObjectState objectState, string messageInfo)
        {
            ProcessState = processState;
            InstalledProgramModel = installedProgramModel;
            ObjectState = objectState;
            MessageInfo = messageInfo;
            SessionId = sessionId;
        }

        /// <summary>
        /// Reports a single leftover item, so ObjectState keeps its enum default.
        /// </summary>
        public UninstallObjectEventArgs(int sessionId, UninstallProcessState processState, IInstalledProgramModel installedProgramModel, ILeftoverItemHierarchicalModel programLeftoverHierarchical, LeftoverObjectState leftoverObjectState)
        {
            ProcessState = processState;
            LeftoverObjectState = leftoverObjectState;
            InstalledProgramModel = installedProgramModel;
            ProgramLeftoverHierarchical = programLeftoverHierarchical;
            SessionId = sessionId;
        }

        /// <summary>
        /// Reports a whole list of leftovers; when the last argument is omitted, RemoveAfterReboot
        /// is false.
        /// </summary>
        public UninstallObjectEventArgs(int sessionId, UninstallProcessState processState, IInstalledProgramModel installedProgramModel, LeftoverObjectState leftoverObjectState, List<ILeftoverItemHierarchicalModel> programLeftovers, bool removeAfterReboot = false)
        {
            ProcessState = processState;
            LeftoverObjectState = leftoverObjectState;
            InstalledProgramModel = installedProgramModel;
            SessionId = sessionId;
            ProgramLeftovers = programLeftovers;
            RemoveAfterReboot = removeAfterReboot;
        }

        public IInstalledProgramModel InstalledProgramModel { get; set; }
        
        /// <summary>
        /// No constructor sets this, so it is false unless a caller assigns it afterwards.
        /// </summary>
        public bool IsUsingTraces { get; set; }
        public LeftoverObjectState LeftoverObjectState { get; set; }
        public string MessageInfo { get; set; }
        public UninstallObjectState ObjectState { get; set; }
        public UninstallProcessState ProcessState { get; set; }
        public ILeftoverItemHierarchicalModel ProgramLeftoverHierarchical { get; set; }
        /// <summary>
        /// This has no setter, so it is null unless the list-taking constructor built this
        /// instance.
        /// </summary>
        public List<ILeftoverItemHierarchicalModel> ProgramLeftovers { get; }
        public bool RemoveAfterReboot { get; set; }
        public int SessionId { get; set; }
    }
}
