/*
 * Passes log messages to five LoggerEventLogs writers, one each for Google Analytics, data hub,
 * Mixpanel, exceptions and general info. Initialize must run before Run: Initialize resolves
 * IDebugModeOperation from the container, and Run builds the writers only when that service
 * reports debug mode. Until then every writer field is null, and each logging call drops its
 * message through ?. without error. The analytics methods also check debug mode and a per-channel
 * enable flag on each call, then put a header built from the event's type above the message.
 */
using System;
using System.Diagnostics;
using System.Text;
using Alvario.Infrastructure;
using Alvario.Infrastructure.Interfaces;
using Alvario.Infrastructure.Interfaces.AnalyticsEvents;
using Alvario.Modules.Logging.Helper;
using Alvario.Modules.Logging.Log;
using Unity;

namespace Alvario.Modules.Logging
{
    internal class LoggingController: ILoggingOperation, IController
    {
        /// <summary>
        /// Kept so that Initialize can resolve the debug-mode service after construction rather
        /// than in the constructor.
        /// </summary>
        private readonly IUnityContainer container;

        /// <summary>
        /// Null before Initialize; Run and the debug-gated methods test it before reading
        /// IsDebugMode.
        /// </summary>
        private IDebugModeOperation debugModeOperation;
        /// <summary>
        /// All five stay null unless Run saw debug mode, and a null writer makes its logging method
        /// do nothing.
        /// </summary>
        private LoggerEventLogs googleAnalyticsLogging, infoLogging, dataHubLogging, mixpanelLogging, exceptionLogging;

        public LoggingController(IUnityContainer container)
        {
            this.container = container;
        }

        public void Initialize()
        {
            debugModeOperation = container.Resolve<IDebugModeOperation>();
        }

        public void LoggingException(Exception exception)
        {
            // Not gated by the enable flags, but exceptionLogging only exists if Run found debug
            // mode; a null exception would fail inside GetExceptionMessageStack.
            exceptionLogging?.Log(GetExceptionMessageStack(exception));
        }

        public void LoggingGa(string message)
        {
            // Unlike LoggingGoogleAnalytics, this writes the message as is, with no header, under
            // the same GA enable flag.
            if (debugModeOperation != null
                && debugModeOperation.IsDebugMode)
            {
                if (debugModeOperation.LoadIsEnableGaLog)
                {
                    googleAnalyticsLogging?.Log(message);
                }
            }
        }

        public void LoggingGataHub(IAnalyticsEvent analyticsEvent, string message)
        {
            if (debugModeOperation != null)
            {
                if (debugModeOperation.IsDebugMode)
                {
                    if (debugModeOperation.LoadIsEnableDataHubLog)
                    {
                        // Header example: an Event hit with Label "open" and Value 3 gives "Event
                        // - ", then the category and action descriptions, then " - open - 3". A
                        // Screenview gives "Screenview - " plus the screen's description, and the
                        // other listed hit types give just the hit name.
                        string addText = analyticsEvent.Hit.ToString();

                        switch (analyticsEvent.Hit)
                        {
                            case HitType.Screenview:
                                addText += " - " + EnumUtils.StringValueOf(analyticsEvent.Screens);
                                break;
                            case HitType.Event:
                                addText += " - " + EnumUtils.StringValueOf(analyticsEvent.Category) 
                                                 + " - " + EnumUtils.StringValueOf(analyticsEvent.Action) 
                                                 + " - " + analyticsEvent.Label 
                                                 + " - " + analyticsEvent.Value;
                                break;
                            case HitType.Transaction:
                                break;
                            case HitType.Socia:
                                break;
                            case HitType.Exception:
                                break;
                            case HitType.Timing:
                                break;
                            case HitType.Item:
                                break;
                            case HitType.Pageview:
                                break;
                            default:
                                // A HitType member outside the listed cases throws here, before
                                // anything is logged.
                                throw new ArgumentOutOfRangeException();
                        }

                        // The header goes on its own line above the caller's text.
                        message = addText + Environment.NewLine + message;

                        dataHubLogging?.Log(message);
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same header rules as LoggingGataHub, but is gated by LoadIsEnableGaLog and
        /// writes to the GA writer.
        /// </summary>
        public void LoggingGoogleAnalytics(IAnalyticsEvent analyticsEvent, string message)
        {
            if (debugModeOperation != null)
            {
                if (debugModeOperation.IsDebugMode)
                {
                    if (debugModeOperation.LoadIsEnableGaLog)
                    {
                        string addText = analyticsEvent.Hit.ToString();
                        switch (analyticsEvent.Hit)
                        {
                            case HitType.Screenview:
                                addText += " - " + EnumUtils.StringValueOf(analyticsEvent.Screens);
                                break;
                            case HitType.Event:
                                addText += " - " + EnumUtils.StringValueOf(analyticsEvent.Category)
                                                 + " - " + EnumUtils.StringValueOf(analyticsEvent.Action)
                                                 + " - " + analyticsEvent.Label
                                                 + " - " + analyticsEvent.Value;
                                break;
                            case HitType.Transaction:
                                break;
                            case HitType.Socia:
                                break;
                            case HitType.Exception:
                                break;
                            case HitType.Timing:
                                break;
                            case HitType.Item:
                                break;
                            case HitType.Pageview:
                                break;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }

                        message = addText + Environment.NewLine + message;

                        googleAnalyticsLogging?.Log(message);
                    }
                }
            }
        }

        public void LoggingInfo(string message)
        {
            infoLogging?.Log(message);
        }

        public void LoggingMixPanel(IAnalyticsEvent analyticsEvent, string message)
        {
            if (debugModeOperation != null)
            {
                if (debugModeOperation.IsDebugMode)
                {
                    if(debugModeOperation.LoadIsEnableMixpanelLog)
                    {
                        // Track adds three property/value lines, People_Set adds one and None adds
                        // none. A null value prints as nothing after " - ", because ?.ToString()
                        // yields null and concatenation treats null as empty.
                        string addText = analyticsEvent.MixpanelEvent.ToString();
                        switch (analyticsEvent.MixpanelEvent)
                        {
                            case MixpanelEventAnalytics.Track:
                                addText += Environment.NewLine + analyticsEvent.MixpanelProperty.ToString() + " - " + analyticsEvent.MixpanelValue?.ToString();
                                addText += Environment.NewLine + analyticsEvent.MixpanelSecondProperty.ToString() + " - " + analyticsEvent.MixpanelSecondValue?.ToString();
                                addText += Environment.NewLine + analyticsEvent.MixpanelThirdProperty.ToString() + " - " + analyticsEvent.MixpanelThirdValue?.ToString();
                                break;
                            case MixpanelEventAnalytics.People_Set:
                                addText += Environment.NewLine + analyticsEvent.MixpanelProperty.ToString() + " - " + analyticsEvent.MixpanelValue?.ToString();
                                break;
                            case MixpanelEventAnalytics.None:
                                break;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }

                        message = addText + Environment.NewLine + message;

                        mixpanelLogging?.Log(message);
                    }
                }
            }
        }

        /// <summary>
        /// Creates the writers only in debug mode; the exception writer uses
        /// EventLogEntryType.Error and the rest use Information. Calling it again replaces all five
        /// with new instances.
        /// </summary>
        public void Run()
        {
            if (debugModeOperation != null)
            {
                if (debugModeOperation.IsDebugMode)
                {
                    googleAnalyticsLogging = new LoggerEventLogs(Constants.StrTitleSrdraLogsGA, Constants.StrMessageAlvarioLogEvent, EventLogEntryType.Information);
                    dataHubLogging = new LoggerEventLogs(Constants.StrTitleSrdraLogsDataHub, Constants.StrMessageAlvarioLogEvent, EventLogEntryType.Information);
                    mixpanelLogging = new LoggerEventLogs(Constants.StrTitleSrdraLogsMixPanel, Constants.StrMessageAlvarioLogEvent, EventLogEntryType.Information);
                    exceptionLogging = new LoggerEventLogs(Constants.StrTitleSrdraLogsException, Constants.StrMessageAlvarioLogEvent, EventLogEntryType.Error);
                    infoLogging = new LoggerEventLogs(Constants.StrTitleSrdraLogsInfo, Constants.StrMessageAlvarioLogEvent, EventLogEntryType.Information);
                }
            }
        }

        /// <summary>
        /// Recurses to the innermost exception first, so messages read from innermost to outermost.
        /// With outer A and inner B the result is "Message -&gt; B", a newline, "Message -&gt; A",
        /// a newline; with no inner exception it is a single line with no newline. From three
        /// levels on, blank lines appear, because the nested text already ends in a newline.
        /// </summary>
        private string GetExceptionMessageStack(Exception e)
        {
            if (e.InnerException != null)
            {
                var strBuilder = new StringBuilder();

                strBuilder.AppendLine(GetExceptionMessageStack(e.InnerException));
                strBuilder.AppendLine("Message -> " + e.Message);

                return strBuilder.ToString();
            }

            return "Message -> " + e.Message;
        }
    }
}
