/*
 * Decides whether an activation attempt succeeded by combining the caller's Status with the server
 * reply, producing a validity flag, a message, a local error type and a server error type.
 * Starting values come from ConstantTable. A missing reply forces an error path. A present reply
 * first yields a parsed server error code and a message, and then the Status switch refines
 * validity. In the Unset case, success also needs the client's key check and LicenseStore's
 * integrity check of the license's Hash2.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Controls.Primitives;
using System.ComponentModel;
using System.Windows.Media.Animation;
using System.Timers;

namespace App
{
    /// <summary>
    /// Turns a Status and server reply into an ActivationResultPrivate; every path ends by writing all
    /// four result fields.
    /// </summary>
    internal class ActivationResultBuilder
    {
        public ActivationResultBuilder()
        {
           
        }

        /// <summary>
        /// keyInfo and client are read only in the Unset branch with a license present; every other
        /// path ignores them.
        /// </summary>
        public ActivationResultPrivate BuildResult(
            Status status,
            ServerResponse response,
            Tuple<bool, byte[], byte[]> keyInfo, 
            ActivationClient client)
        {
            ActivationResultPrivate result = default(ActivationResultPrivate);

            // Any members besides the four assigned at the end keep whatever ResetToDefault leaves
            // in them.
            SettingsBlockResetter.ResetToDefault(ref result);

            // These starting values reach the result wherever no later branch overwrites them,
            // including for any Status value the switch does not name.
            bool isValid = ConstantTable.GetInt(6772) != 0;
            ElbeTor.DalriTor.API.ServerErrorTypes serverErrorType = (ElbeTor.DalriTor.API.ServerErrorTypes)ConstantTable.GetInt(6776);
            ElbeTor.DalriTor.Localization.ErrorTypes errorType = (ElbeTor.DalriTor.Localization.ErrorTypes)ConstantTable.GetInt(6780);
            String errorMessage = String.Empty;

            // With no reply there is no code to parse, so serverErrorType keeps its starting value
            // and only the local error and message change.
            if (response == null)
            {
                isValid = ConstantTable.GetInt(6784) != 0;
                errorType = (ElbeTor.DalriTor.Localization.ErrorTypes)ConstantTable.GetInt(6788);
                errorMessage = ErrorMessageTable.Instance.GetMessage(
                    (ElbeTor.DalriTor.Localization.ErrorTypes)ConstantTable.GetInt(6792)
                );
            }
            else
            {
                ElbeTor.DalriTor.API.ServerErrorTypes parsedServerErrorType;
                // Enum.TryParse accepts a member name or a numeric string; if neither matches,
                // serverErrorType silently keeps its starting value.
                if (Enum.TryParse(InstanceHolder084.Invoke(
                    ref response.ErrorCode), 
                    out parsedServerErrorType))
                {
                    serverErrorType = parsedServerErrorType;
                }

                if (response.ErrorDetails != null)
                {
                    errorMessage = response.ErrorDetails.Error;
                    // The message prefers Error and falls back to Body when EmptyStringCheck flags
                    // Error; with no ErrorDetails it stays empty.
                    if (EmptyStringCheck.Invoke(
                        errorMessage))
                    {
                        errorMessage = response.ErrorDetails.Body;
                    }
                }

                switch (status)
                {
                    case Status.Unset:
                        {
                            // Only a server error of zero leads on to the license checks; any
                            // other value just sets the local error type.
                            if (serverErrorType == 0)
                            {
                                if (response.License != null)
                                {
                                    Holder070.Invoke(StringTable.GetString(15095));

                                    // Both checks must pass. VerifyIntegrity compares Hash2
                                    // against a checksum LicenseStore derives from
                                    // MachineFingerprint, MachineIdentity and a third value, so
                                    // the server's Hash2 must match this machine's derived string.
                                    if (client.VerifyKeys(DefaultHolder152.Apply(keyInfo), DefaultHolder24.Apply(keyInfo))
                                        && LicenseStore.Instance.VerifyIntegrity(response.License.Hash2))
                                    {
                                        isValid = ConstantTable.GetInt(6796) != 0;
                                        // This break leaves the whole switch, so the success path
                                        // keeps the starting errorType and any message taken from
                                        // ErrorDetails.
                                        break;
                                    }

                                    DebugWriter.Invoke(StringTable.GetString(15160));
                                    isValid = ConstantTable.GetInt(6800) != 0;
                                    errorType = (ElbeTor.DalriTor.Localization.ErrorTypes)ConstantTable.GetInt(6804);
                                    errorMessage = ErrorMessageTable.Instance.GetMessage(
                                        (ElbeTor.DalriTor.Localization.ErrorTypes)ConstantTable.GetInt(6808));
                                }
                                else
                                {
                                    DebugWriter.Invoke(StringTable.GetString(15239));
                                    isValid = ConstantTable.GetInt(6812) != 0;
                                    errorType = (ElbeTor.DalriTor.Localization.ErrorTypes)ConstantTable.GetInt(6816);
                                    errorMessage = ErrorMessageTable.Instance.GetMessage(
                                        (ElbeTor.DalriTor.Localization.ErrorTypes)ConstantTable.GetInt(6820));
                                }
                            }
                            else
                            {
                                errorType = (ElbeTor.DalriTor.Localization.ErrorTypes)ConstantTable.GetInt(6824);
                            }
                            break;
                        }

                    case Status.Active:
                        {
                            // Active skips the key and integrity checks; a zero server error plus
                            // a License object is enough.
                            if (serverErrorType == 0
                                && response.License != null)
                            {
                                isValid = ConstantTable.GetInt(6828) != 0;
                            }
                            else
                            {
                                errorType = (ElbeTor.DalriTor.Localization.ErrorTypes)ConstantTable.GetInt(6832);
                            }
                            break;
                        }

                    case Status.Complete:
                        {
                            // Unlike the other cases, success is tested against a table constant
                            // rather than zero.
                            if ((int)serverErrorType == ConstantTable.GetInt(6836))
                            {
                                isValid = ConstantTable.GetInt(6840) != 0;
                            }
                            else
                            {
                                errorType = (ElbeTor.DalriTor.Localization.ErrorTypes)ConstantTable.GetInt(6844);
                            }
                            break;
                        }
                }
            }

            result.IsValid = isValid;
            result.Message = errorMessage;
            result.LocalError = errorType;
            result.ServerError = serverErrorType;

            return result;
        }
    }
}
