using System;

namespace ElbeTor.DalriTor.API
{
	public enum LicenseInformationKeys
	{
		ActivationIdKey,
		UserNameKey,
		UserEmailKey,
		ActivationDateKey,
		ExpirationDateKey,
		ExpirationVersionKey,
		ActivationTagKey,
		BetaOnlyKey,
		ApplicationBundleId,
		SubscriptionKey,
		ExpirationSubscriptionDateKey,
		UpdateSubscriptionDateKey
	}
	public enum ServerErrorTypes
	{
		Unknown,
		EmptyProduct,
		NoSuchProduct,
		AbsentUsername,
		AbsentActivationCode,
		NeedProductUpgrade,
		OldKeyUsed,
		WrongActivationNumber,
		AlreadyActivated,
		FailedToReactivate,
		KeyExpired,
		InternalServerError,
		KeyForOtherProduct,
		UFOTookServer,
		ReactivationKeyNotFound,
		BetaOnlyKeyError,
		ProductVersionExpired,
		ValidationErrorOnServer,
		LicenseWasDeactivated,
		OrderRefunded,
		SubscriptionWasCanceled,
		SubscriptionChargeFailed,
		SubscriptionWasExpired
	}
}
namespace ElbeTor.DalriTor.Localization
{
	public enum ErrorTypes
	{
		ConnectionDoesNotExist,
		ErrorWhileCommunicatingServer,
		ErrorServerFailedToProcessRequest,
		ErrorCannotParseLicense,
		ValidationError,
		AlreadyDeactivated,
		FailedToDeactivate
	}
}
namespace ElbeTor.DalriTor.Store
{
	public interface ITimeStampStore
	{
		Tuple<long, long> LoadData();

		void ExpireTrial();

		void SaveData(long timeStamp, long period, bool rewrite = false);

		long GetTrialTimeRemained();

		DateTime UtcNow();
	}
}
namespace ElbeTor.DalriTor.UI.Localization
{
	public enum PluralForms
	{
		/// <summary>
		/// Only this member has an explicit value. The rest count on from it, so the number in a
		/// name is not its value: CMPluralRule7 is 3 and CMPluralRule9 is 4.
		/// </summary>
		CMPluralRuleUnknown = -1,
		CMPluralRule0,
		CMPluralRule1,
		CMPluralRule2,
		CMPluralRule7,
		CMPluralRule9
	}
}
namespace ElbeTor.DalriTor.UI.States
{
	/// <summary>
	/// Values follow declaration order from 0. Inserting a member shifts every later value.
	/// </summary>
	public enum ActivationStates
	{
		WelcomeScreen,
		TrialScreen,
		TrialProgressScreen,
		ActivationScreen,
		ActivationInProgress,
		SuccessScreen,
		ErrorScreen
	}
}
namespace ElbeTor.VelvoDor.Cryptography
{
	public enum MD5InitializerConstant : uint
	{
		/// <summary>
		/// The four words are the standard MD5 starting state A, B, C and D. Changing any of them
		/// yields digests that match no other MD5 implementation.
		/// </summary>
		InitialValueA = 1732584193u,
		InitialValueB = 4023233417u,
		InitialValueC = 2562383102u,
		InitialValueD = 271733878u
	}
}
namespace ElbeTor.VelvoDor.TimeProvider
{
	public interface ITimeProvider
	{
		DateTimeOffset UtcNow();
	}
}
namespace ElbeTor.VelvoDor.TimerProvider
{
	public interface ITimer
	{
		void Start(double interval);

		void Stop();

		void Action(Action action);
	}
}
namespace ElbeTor.FensaNor.API
{
	public enum FeedbackTypes
	{
		/// <summary>
		/// Numbering starts at 1, so default(FeedbackTypes) is 0 and matches no named member.
		/// </summary>
		CrashReport = 1,
		Exception,
		Feedback,
		BugReport,
		SupportRequest
	}
}
namespace ElbeTor.TormeBex.API
{
	/// <summary>
	/// Values follow declaration order, so UpdateExist is 5 and the last member.
	/// </summary>
	public enum UpdateCheckResults
	{
		ConnectionProblem,
		CheckError,
		ValidationError,
		ParseError,
		UpdateDoesNotExist,
		UpdateExist
	}
}
