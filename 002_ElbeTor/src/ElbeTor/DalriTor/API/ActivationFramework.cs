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
				// The first access creates the instance through the factory; later accesses reuse
				// it.
				if(_current != null)
					return _current;

				_current = ActivationInstanceFactory.GetCurrent();
				return _current;
			}
		}

		/// <summary>
		/// Scans the public instance methods of every type in this assembly and wraps the first
		/// match in a dynamic method that creates a new instance of the declaring type and calls
		/// that method on it. Returns null when nothing matches.
		/// </summary>
		public Delegate FindDelegate(int delegateType)
		{
			var types = typeof (ElbeTor.DalriTor.API.ActivationFramework).Assembly.GetTypes();

			for(var i = 0; i < types.Count(); i++)
			{
				var type = types[i];

				var methods = type.GetMethods(BindingFlags.Instance | BindingFlags.Public);
				for(var index = 0; index < methods.Count(); index++)
				{
					var methodInfo = methods[index];

					var paramTypeCount = 0;
					var paramsCount = 0;
					// The dashes are stripped from a fresh GUID so each dynamic method gets its
					// own 32-character hex name.
					Guid rcvGuid = Guid.NewGuid();
					var methodName = rcvGuid.ToString().Replace("-","");
					Type parameterType = typeof(int);
					Type[] paramTypes = new Type[0];
					Type returnType = typeof(void);

					if(delegateType == DMRemoteCallServices.GetSettingInt)
					{
						parameterType = typeof(bool);
						paramTypes = new Type[] { typeof(int) };
						returnType = typeof(object);
					}
					else if(delegateType == DMRemoteCallServices.Activate)
					{
						paramTypes = new Type[] { typeof(string), typeof(string), typeof(string), typeof(bool?) };
						returnType = typeof(long);
					}
					else if(delegateType == DMRemoteCallServices.CheckTrial)
					{
						paramTypes = new Type[] { typeof(long) };
						returnType = typeof(bool);
					}

					var parameters = methodInfo.GetParameters();

					if(parameters.Count() == paramTypeCount)
					{
						if(parameters.Count(n => n.ParameterType == parameterType && n.IsOptional) == paramsCount)
						{
							var dMethod = new DynamicMethod(methodName,
							                                MethodAttributes.Public | MethodAttributes.Static,
							                                CallingConventions.Standard,
																			returnType,
							                                paramTypes,
							                                type.Module,
							                                false);

							ILGenerator il = dMethod.GetILGenerator();
							LocalBuilder instance = il.DeclareLocal(type);
							LocalBuilder returnValue = il.DeclareLocal(returnType);
							
							il.Emit(OpCodes.Newobj, type.GetConstructor(Type.EmptyTypes));
							il.Emit(OpCodes.Stloc_0);
							il.Emit(OpCodes.Ldloc_0);

							// A XOR that yields zero is an equality test, so each branch runs only
							// for that one service id.
							if((delegateType ^ DMRemoteCallServices.SendRegistredUsersMeasurements) == 0
								)
							{
								il.Emit(OpCodes.Ldarg_0);
								il.Emit(OpCodes.Ldarg_1);
								il.Emit(OpCodes.Ldarg_2);
								il.Emit(OpCodes.Ldarg_3);
							}

							if( (delegateType ^ DMRemoteCallServices.GetSettingString) == 0 ||
								(delegateType ^DMRemoteCallServices.GetSettingInt) == 0)
							{
								paramsCount = 1;
								il.DeclareLocal(typeof (string));
								il.DeclareLocal(typeof(string));
								il.DeclareLocal(typeof(string));
								il.DeclareLocal(typeof(bool));
								il.Emit(OpCodes.Ldnull);
								il.Emit(OpCodes.Stloc_2);
								il.Emit(OpCodes.Ldloc_2);

								il.Emit(OpCodes.Ldnull);
								il.Emit(OpCodes.Stloc_3);
								il.Emit(OpCodes.Ldloc_3);

								il.Emit(OpCodes.Ldnull);
								il.Emit(OpCodes.Stloc, (byte)5);
								il.Emit(OpCodes.Ldloc_S, (byte)5);
								il.Emit(OpCodes.Ldc_I4_0);
								il.Emit(OpCodes.Stloc, (byte)6);
								il.Emit(OpCodes.Ldloc_S, (byte)6);

								if( (delegateType ^ DMRemoteCallServices.GetSettingString) == 0)
									il.Emit(OpCodes.Ldc_I4_1);

								if( (delegateType ^ DMRemoteCallServices.GetSettingInt) == 0)
									il.Emit(OpCodes.Ldc_I4_2);
							}

							if( (delegateType ^ DMRemoteCallServices.GetSettingString) == 0 ||
								(delegateType ^ DMRemoteCallServices.GetSettingInt) == 0 ||
								(delegateType ^ DMRemoteCallServices.SendRegistredUsersMeasurements) == 0 )
							{
								il.Emit(OpCodes.Ldarg_0);
							}

							if( (delegateType ^ DMRemoteCallServices.GetSettingString) == 0 ||
								(delegateType ^ DMRemoteCallServices.GetSettingInt) == 0)
							{
								il.Emit(OpCodes.Ldarg_0);
								il.Emit(OpCodes.Ldarg_1);
							}

							for ( int j = 0; j < paramsCount; j++ )
								il.Emit(OpCodes.Ldc_I4_0);

							il.Emit(OpCodes.Callvirt,methodInfo);

							if (returnType != typeof (void))
							{
								il.Emit(OpCodes.Stloc_1);
								il.Emit(OpCodes.Ldloc_1);
							}

							il.Emit(OpCodes.Ret);
							
							
							// The Func type is the parameter types followed by the return type.
							// For Activate this gives Func<string, string, string, bool?, long>,
							// which is the cast Activate depends on.
							var typeArray = new List<Type>();
							foreach(Type param in paramTypes)
								typeArray.Add(param);

							typeArray.Add(returnType);

							return dMethod.CreateDelegate(Expression.GetFuncType(typeArray.ToArray()));

						}
					}

				}
			}
			return null;
		}
		
		/// <summary>
		/// check for the license key existence, license status, and an eventual expiration date
		/// </summary>
		/// <param name="informationKeys">the information key</param>
		/// <returns>a <see cref="ActivationInfo"/> containing the license status</returns>
		public ActivationInfo GetLicenseInformation(LicenseInformationKeys informationKeys)
		{
			var lError = string.Empty;

			// If no delegate is found or it returns null, the result carries an empty string
			// instead.
			var target = FindDelegate(DMRemoteCallServices.GetSettingInt) as Func<int, object>;
			if(target != null)
			{
				var ret = target((int)informationKeys);
				if(ret != null)
					return new ActivationInfo(lError != string.Empty, ret);
			}

			return new ActivationInfo(lError != string.Empty, string.Empty);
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
			return (ActivationResult)Marshal.PtrToStructure(new IntPtr((Current.FindDelegate(DMRemoteCallServices.Activate) as Func<string, string, string, bool?, long>)(activationCode, userName, userEmail, keepUpToDate)), typeof(ActivationResult));
		}
		/// <summary>
		/// Checks for app trial
		/// </summary>
		/// <returns>a <see cref="TrialInfo"/> containing the result of the trial check</returns>
		public TrialInfo Trial(TrialType trialType)
		{
			// The delegate receives the address of an unmanaged copy of trialType, passed as a
			// long.
			var getTrial = Current.FindDelegate(DMRemoteCallServices.CheckTrial) as Func<long, bool>;

			IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(trialType));
			//marshals managed object from trialType object to unmanaged memory block ptr
			Marshal.StructureToPtr(trialType, ptr, false);
			//convert the IntPtr to long because the delegate takes a long
			var iprt = ptr.ToInt64();
			// Any exception, including one from a null delegate, is swallowed and reported as
			// TrialInfo(false, false).
			try
			{
				var result = getTrial(iprt);
				return new TrialInfo(result != false, result);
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
			if (actNumber.Length > 6 && actNumber.IndexOf('-') == -1 && (actNumber.IndexOf('-') == actNumber.Length - 4 || actNumber.IndexOf('-') == actNumber.Length - 5))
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
						return s.Replace(new DMKeyArgName().ToString(), string.Empty).Trim();
			}
			return string.Empty;
		}
	}
}
