using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using ElbeTor.AllaRo;
using ElbeTor.DalriTor.InternetHelper;
using ElbeTor.DalriTor.Localization;
using ElbeTor.DalriTor.Store;
using ElbeTor.VelvoDor.InternetHelper;
using ElbeTor.VelvoDor.SystemInfo;
using Newtonsoft.Json;

namespace ElbeTor.DalriTor.API
{
	using InternetHelper = ElbeTor.VelvoDor.InternetHelper.InternetHelper;
	using TrialType = ElbeTor.AllaRo.TrialType;

	/// <summary>
	/// The services that <see cref="ActivationFramework.FindDelegate"/> hands out, over the
	/// activation server (DataHelper), the licence store, the trial time stamps and the ValueStore.
	/// </summary>
	internal static class ActivationServices
	{
		/// <summary>IsActivated results.</summary>
		internal const int NotActivated = 0;
		/// <summary>
		/// These are the IsActivated values that TrackingFramework sends as dm_activation_status.
		/// </summary>
		internal const int Activated = 1;
		internal const int Expired = 2;

		private const long SecondsPerDay = 86400;

		internal static Delegate Find(int delegateType)
		{
			// Each call builds a new delegate, and an id with no case returns null.
			switch (delegateType)
			{
				case DelegateType.Activate:
					return new Func<string, string, string, bool?, long>(Activate);
				case DelegateType.Validate:
					return new Func<long>(() => Post(new DataHelper(null, null, null, DataHelperActions.Validate)));
				case DelegateType.Deactivate:
					return new Func<long>(() => Post(new DataHelper(null, null, null, DataHelperActions.Deactivate)));
				case DelegateType.IsActivated:
					return new Func<int>(IsActivated);
				case DelegateType.LicenseInformation:
					return new Func<int, object>(LicenseInformation);
				case DelegateType.StartTrial:
					return new Func<long, bool>(StartTrial);
				case DelegateType.GetTrial:
					return new Func<Tuple<int, int>>(GetTrial);
				case DelegateType.GetRawTrialValue:
					// The raw stamps are (trial end, trial length) in seconds.
					return new Func<Tuple<long, long>>(() => TimeStampStore.Current.LoadData());
				case DelegateType.GetTrialTimeRemained:
					return new Func<long>(() => TimeStampStore.Current.GetTrialTimeRemained());
				case DelegateType.GetStoreLink:
					return new Func<string>(GetStoreLink);
				case DelegateType.HasSubscription:
					return new Func<int>(HasSubscription);
				case DelegateType.AddToStoreValue:
					return new Func<string, string, bool>((key, value) => ValueStore.Current.SaveData(key, value, true));
				case DelegateType.GetStoreValue:
					return new Func<string, Tuple<string, string>>(key => ValueStore.Current.LoadData(key));
				case DelegateType.RemoveStoreValue:
					return new Func<string, bool>(key => ValueStore.Current.RemoveData(key));
				case DelegateType.AddToStoreOrIncrementValue:
					return new Func<string, int, Tuple<string, int>>((key, value) => ValueStore.Current.IncrementValue(key, value));
			}
			return null;
		}

		private static long Activate(string key, string name, string email, bool? keepUpToDate)
		{
			return Post(new DataHelper(key, name, email) { KeepUpToDate = keepUpToDate });
		}

		/// <summary>
		/// Posts the encrypted request (activation, validation or deactivation) to
		/// AllaRoSettings.ActivationURL and checks the signed reply. Only a reply with error code 0,
		/// a valid signature and a licence bound to this machine is stored; a deactivation with error
		/// code 0 removes the stored licence (AlreadyDeactivated without one), a refused one fails
		/// with FailedToDeactivate. Returns the address of an ActivationResult (UTF-8 error text).
		/// </summary>
		private static long Post(DataHelper helper)
		{
			// Error starts empty, so a successful result still carries text for
			// ActivationResult.Error to read.
			var result = new ActivationResultPrivate { Error = string.Empty };
			try
			{
				var payload = helper.Value;
				var http = new InternetHelper();
				try
				{
					foreach (var header in new HeaderHelper(payload).Headers)
						http.Headers[header.Key] = header.Value;
				}
				catch (Exception e)
				{
					// The system-info header needs WMI and a desktop session; the request goes
					// without the informational headers when they cannot be built.
					System.Diagnostics.Trace.TraceWarning("Could not build the request headers: " + e.Message);
				}
				var body = new MemoryStream();
				Exception error = null;
				// The check below only sees an error raised before PostToStream returns.
				http.RequestCompleted += (sender, e) => error = e.Error;
				http.PostToStream(AllaRoSettings.ActivationURL, Encoding.UTF8.GetBytes(payload), body, false);
				if (error != null)
				{
					var web = error as WebException;
					// Without a WebException or without a server response, the error is
					// ConnectionDoesNotExist. A server that answered with an error gives
					// ErrorWhileCommunicatingServer.
					Fail(ref result, web == null || web.Response == null ? ErrorTypes.ConnectionDoesNotExist : ErrorTypes.ErrorWhileCommunicatingServer);
				}
				else
				{
					CheckReply(helper, body.ToArray(), ref result);
				}
			}
			catch (Exception e)
			{
				System.Diagnostics.Trace.TraceError("Activation failed: " + e.Message);
				Fail(ref result, ErrorTypes.ErrorWhileCommunicatingServer);
			}
			// The result is copied to unmanaged memory, and its address travels as a long.
			// ActivationFramework.Activate reads it back with PtrToStructure.
			IntPtr pointer = Marshal.AllocHGlobal(Marshal.SizeOf(result));
			Marshal.StructureToPtr(result, pointer, false);
			return pointer.ToInt64();
		}

		private static void CheckReply(DataHelper helper, byte[] body, ref ActivationResultPrivate result)
		{
			Tuple<bool, byte[], byte[]> frame;
			try
			{
				// The body is Base64 text of the framed reply. Any decoding or parsing exception
				// counts as an unparsed frame.
				frame = helper.ParseResponse(new MemoryStream(Convert.FromBase64String(Encoding.UTF8.GetString(body))));
			}
			catch (Exception)
			{
				frame = new Tuple<bool, byte[], byte[]>(false, null, null);
			}
			if (!frame.Item1)
			{
				Fail(ref result, ErrorTypes.ErrorServerFailedToProcessRequest);
				return;
			}
			// The signature is checked before the payload is parsed, so unsigned data is never
			// deserialized.
			if (!helper.Verify(frame.Item2, frame.Item3))
			{
				Fail(ref result, ErrorTypes.ValidationError);
				return;
			}
			ActivationResponseData response = null;
			try
			{
				// Unreadable data leaves response null. For a deactivation that skips the
				// deactivation branch and ends in ErrorCannotParseLicense.
				response = JsonConvert.DeserializeObject<ActivationResponseData>(helper.ParseData(frame.Item2));
			}
			catch (Exception)
			{
			}
			bool deactivate = helper.Action == DataHelperActions.Deactivate;
			if (response != null && response.errorCode != 0)
			{
				Fail(ref result, deactivate ? ErrorTypes.FailedToDeactivate : ErrorTypes.ErrorServerFailedToProcessRequest);
				// A code that is not defined in ServerErrorTypes becomes Unknown. A non-empty
				// server message replaces the localized text from Fail, and localized_message is
				// preferred over message.
				result.ServerErrorType = Enum.IsDefined(typeof(ServerErrorTypes), response.errorCode) ? (ServerErrorTypes)response.errorCode : ServerErrorTypes.Unknown;
				var info = response.errorInfo;
				if (info != null && !string.IsNullOrEmpty(info.localized_message ?? info.message))
					result.Error = info.localized_message ?? info.message;
				return;
			}
			if (deactivate && response != null)
			{
				// When the server accepts a deactivation but no licence is stored, it fails with
				// AlreadyDeactivated.
				if (LicenseStore.Current.LoadLicense() == null)
				{
					Fail(ref result, ErrorTypes.AlreadyDeactivated);
					return;
				}
				LicenseStore.Current.Remove();
				result.Success = true;
				return;
			}
			if (response == null || response.license == null)
			{
				Fail(ref result, ErrorTypes.ErrorCannotParseLicense);
				return;
			}
			// The checks short-circuit, so Save only runs when the bundle id and the hash2
			// integrity both pass.
			if (response.license.bundle_id != AllaRoSettings.ApplicationBundleId || !LicenseStore.Current.VerifyIntegrity(response.license.hash2)
				|| !LicenseStore.Current.Save(response.license))
			{
				Fail(ref result, ErrorTypes.ValidationError);
				return;
			}
			result.Success = true;
		}

		private static void Fail(ref ActivationResultPrivate result, ErrorTypes error)
		{
			result.Success = false;
			result.ErrorCode = error;
			// Callers may overwrite Error afterwards with the server's message.
			result.Error = LocalizedErrors.Current.GetText(error);
		}

		private static LicenseData2 LoadLicense()
		{
			var data = LicenseStore.Current.LoadLicense();
			if (data == null)
				return null;
			var license = JsonConvert.DeserializeObject<LicenseData2>(Encoding.UTF8.GetString(data));
			// A licence whose hash2 fails the check is treated as absent by every caller.
			return license != null && LicenseStore.Current.VerifyIntegrity(license.hash2) ? license : null;
		}

		/// <summary>
		/// 1 with a valid licence of this machine, 2 when it has expired (the subscription end
		/// counts for a subscription), else 0; a beta-only licence does not count for a release.
		/// </summary>
		private static int IsActivated()
		{
			var license = LoadLicense();
			if (license == null || (license.beta_only == 1 && !AllaRoSettings.IsBeta))
				return NotActivated;
			// A subscription without an end date gives 0, which means the licence never expires.
			long expiration = license.subscription == 1 ? license.subscription_expiration_date ?? 0 : license.expiration_date;
			// Expired is returned only when the end lies strictly before the current time.
			if (expiration != 0 && expiration < TimeStampStore.Current.Now())
				return Expired;
			return Activated;
		}

		/// <summary>
		/// A field of the stored licence by LicenseInformationKeys; null without a licence.
		/// </summary>
		private static object LicenseInformation(int field)
		{
			var license = LoadLicense();
			if (license == null)
				return null;
			switch ((LicenseInformationKeys)field)
			{
				case LicenseInformationKeys.ActivationIdKey: return license.activation_id;
				case LicenseInformationKeys.UserNameKey: return license.name;
				case LicenseInformationKeys.UserEmailKey: return license.email;
				case LicenseInformationKeys.ActivationDateKey: return license.activation_date;
				case LicenseInformationKeys.ExpirationDateKey: return license.expiration_date;
				case LicenseInformationKeys.ExpirationVersionKey: return license.expiration_version;
				case LicenseInformationKeys.ActivationTagKey: return license.activation_tag;
				case LicenseInformationKeys.BetaOnlyKey: return license.beta_only;
				case LicenseInformationKeys.ApplicationBundleId: return license.bundle_id;
				case LicenseInformationKeys.SubscriptionKey: return license.subscription;
				case LicenseInformationKeys.ExpirationSubscriptionDateKey: return license.subscription_expiration_date;
				case LicenseInformationKeys.UpdateSubscriptionDateKey: return license.subscription_update_date;
			}
			return null;
		}

		private static int HasSubscription()
		{
			var license = LoadLicense();
			return license != null && license.subscription == 1 ? 1 : 0;
		}

		/// <summary>
		/// Starts the trial that the TrialType at the given address describes. Refused with a
		/// licence; a trial already started is kept as it is.
		/// </summary>
		private static bool StartTrial(long trialTypeAddress)
		{
			// Only Activated refuses a trial, so an expired licence can still start one.
			if (trialTypeAddress <= 0 || IsActivated() == Activated)
				return false;
			var trial = (TrialType)Marshal.PtrToStructure(new IntPtr(trialTypeAddress), typeof(TrialType));
			// The first flag set wins, in the order day, week, two weeks, month, custom. A week is
			// 604,800 seconds, and a custom period is used as given in seconds.
			long length = trial.DMTrialDay ? SecondsPerDay
				: trial.DMTrialWeek ? 7 * SecondsPerDay
				: trial.DMTrialTwoWeeks ? 14 * SecondsPerDay
				: trial.DMTrialMonth ? 30 * SecondsPerDay
				: trial.DMCustom ? trial.DMTrialPeriod : 0;
			if (length <= 0)
				return false;
			// Stored as (end, length). A week started at 1,000,000 is saved as (1,604,800,
			// 604,800).
			TimeStampStore.Current.SaveData(TimeStampStore.Current.Now() + length, length);
			return true;
		}

		/// <summary>
		/// (trial length, time passed) in seconds; (0, 0) before a trial is started.
		/// </summary>
		private static Tuple<int, int> GetTrial()
		{
			var data = TimeStampStore.Current.LoadData();
			if (data.Item1 == 0 || data.Item2 == 0)
				return Tuple.Create(0, 0);
			long remaining = data.Item1 - TimeStampStore.Current.Now();
			// With length 604,800, end 1,604,800 and now 1,100,000, the remaining time is 504,800
			// and the time passed is 100,000. Once the end has passed, the time passed exceeds the
			// length.
			return Tuple.Create((int)data.Item2, (int)(data.Item2 - remaining));
		}

		private static string GetStoreLink()
		{
			if (string.IsNullOrEmpty(AllaRoSettings.StoreURL))
				return null;
			// The parameters are copied so the settings dictionary is left unchanged. The
			// identifier and version keys replace any of the same name.
			var parameters = new Dictionary<string, string>(AllaRoSettings.StoreAdditionalParameters);
			parameters["identifier"] = SIDHelper.Value;
			parameters["version"] = AllaRoSettings.ApplicationVersion;
			var query = string.Join("&", parameters.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value)));
			// The query is joined with "&" when StoreURL already has one.
			return AllaRoSettings.StoreURL + (AllaRoSettings.StoreURL.Contains("?") ? "&" : "?") + query;
		}
	}
}
