using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using ElbeTor.AllaRo;

namespace ElbeTor.DalriTor.API
{
	public class ActivationFramework
	{
		private static ActivationFramework _current;
		private ActivationFramework()
		{
		}

		public static ActivationFramework Current
		{
			get
			{
				// The first access creates the instance; later accesses reuse it.
				if(_current != null)
					return _current;

				_current = new ActivationFramework();
				return _current;
			}
		}

		/// <summary>
		/// Returns the service behind a <see cref="DelegateType"/> id as a typed Func (for
		/// example Func&lt;int&gt; for IsActivated). Returns null for an unknown id.
		/// </summary>
		public Delegate FindDelegate(int delegateType)
		{
			return ActivationServices.Find(delegateType);
		}
		
		/// <summary>
		/// check for the license key existence, license status, and an eventual expiration date
		/// </summary>
		/// <param name="informationKeys">the information key</param>
		/// <returns>a <see cref="ActivationInfo"/> containing the license status</returns>
		public ActivationInfo GetLicenseInformation(LicenseInformationKeys informationKeys)
		{
			// If no delegate is found or it returns null, the result fails and carries an empty
			// string instead.
			var target = FindDelegate(DelegateType.LicenseInformation) as Func<int, object>;
			if(target != null)
			{
				var ret = target((int)informationKeys);
				if(ret != null)
					return new ActivationInfo(true, ret);
			}

			return new ActivationInfo(false, string.Empty);
		}
		/// <summary>
		/// activate the license key
		/// </summary>
		/// <param name="activationCode">the license key</param>
		/// <param name="userName">the user full name associated to the license key</param>
		/// <param name="userEmail">the user email associated to the license key</param>
		/// <returns>a <see cref="ActivationResult"/> result containing the license status</returns>
		public ActivationResult Activate(String activationCode, String userName, String userEmail, bool keepUpToDate)
		{
			// The long returned by the delegate is read as the address of an ActivationResult and
			// copied into a managed value. If no delegate is found, this line throws a
			// NullReferenceException.
			return (ActivationResult)Marshal.PtrToStructure(new IntPtr((Current.FindDelegate(DelegateType.Activate) as Func<string, string, string, bool?, long>)(activationCode, userName, userEmail, keepUpToDate)), typeof(ActivationResult));
		}
		/// <summary>
		/// Checks for app trial
		/// </summary>
		/// <returns>a <see cref="TrialInfo"/> containing the result of the trial check</returns>
		public TrialInfo Trial(TrialType trialType)
		{
			// The delegate receives the address of an unmanaged copy of trialType, passed as a
			// long.
			var getTrial = Current.FindDelegate(DelegateType.StartTrial) as Func<long, bool>;

			IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(trialType));
			//marshals managed object from trialType object to unmanaged memory block ptr
			Marshal.StructureToPtr(trialType, ptr, false);
			//convert the IntPtr to long because the delegate takes a long
			var address = ptr.ToInt64();
			// Any exception, including one from a null delegate, is swallowed and reported as
			// TrialInfo(false, false).
			try
			{
				var result = getTrial(address);
				return new TrialInfo(result, result);
			}
			catch(Exception)
			{}
			return new TrialInfo(false, false);
		}
		/// <summary>
		/// Prepare licence key before activating
		/// </summary>
		/// <param name="actNumber">the license key</param>
		/// <returns>a prepared license key</returns>
		public string PrepareKey(string actNumber)
		{
			actNumber = actNumber.Trim();

			actNumber = actNumber.Replace("\n", string.Empty);
			actNumber = actNumber.Replace("\r", string.Empty);
			actNumber = actNumber.Replace("-", string.Empty);
			actNumber = actNumber.Replace("\t", string.Empty);
			actNumber = actNumber.Replace(" ", string.Empty);
			actNumber = actNumber.Replace("O", string.Empty);
			actNumber = actNumber.Replace("o", string.Empty);
			actNumber = actNumber.Replace("I", string.Empty);
			actNumber = actNumber.Replace("L", string.Empty);
			actNumber = actNumber.Replace("l", string.Empty);
			actNumber = actNumber.ToLower();

			return actNumber;
		}

		/// <summary>
		/// Check if license key has valid format
		/// </summary>
		/// <param name="actNumber">the license key</param>
		/// <returns>true if valid false if invalid</returns>
		public bool IsKeyValid(string actNumber)
		{
			// Longer than 6 characters, and either without '-' (a prepared key) or with its first
			// '-' fourth or fifth from the end.
			if (actNumber.Length > 6 && (actNumber.IndexOf('-') == -1 || actNumber.IndexOf('-') == actNumber.Length - 4 || actNumber.IndexOf('-') == actNumber.Length - 5))
				return true;
			return false;
		}

		/// <summary>
		/// Check if license is valid or need additional informations( like Email, Account).
		/// </summary>
		/// <param name="actNumber">the license key</param>
		/// <returns>true if more information is needed false if invalid key format</returns>
		public bool IsAdditionalInfoNeeded(string actNumber)
		{
			// Returns false only for a key longer than 6 characters whose first '-' is third from
			// the end, such as "ABCDE-12" (length 8, '-' at index 5). Null, blank and every other
			// key return true.
			if (!string.IsNullOrWhiteSpace(actNumber) && actNumber.Length > 6)
				if(actNumber.IndexOf('-') == actNumber.Length - 3)
					return false;

			return true;
		}
		/// <summary>
		/// Check if app is started by URL Schema
		/// </summary>
		/// <returns>true if is started with key param in app parameters</returns>
		public bool IsRunUsingURLSchema()
		{
			// Element 0 is the program path and is checked as well. The match is a
			// case-insensitive prefix test against the DMKeyArgName text.
			var commandLineArgs = Environment.GetCommandLineArgs();
			for(var i = 0; i < commandLineArgs.Length; i++)
			{
				if(commandLineArgs[i].ToLower().StartsWith(new DMKeyArgName().ToString().ToLower()))
					return true;
			}

			return false;
		}
		/// <summary>
		/// Gets license key from URL schema
		/// </summary>
		/// <returns>license key if found &lt;empty&gt; if there is no -key param</returns>
		public string GetKeyFromURLSchema()
		{
			var commandLineArgs = Environment.GetCommandLineArgs();
			for(var i = 0; i < commandLineArgs.Length; i++)
			{
				var s = commandLineArgs[i];

				// A blank argument name never matches, so the method returns an empty string.
				if(!string.IsNullOrWhiteSpace(new DMKeyArgName().ToString()))
					if(s.ToLower().StartsWith(new DMKeyArgName().ToString().ToLower()))
						return s.Substring(new DMKeyArgName().ToString().Length).Trim();
			}
			return string.Empty;
		}
	}
}
