/*
 * Keeps a trial's timing state in two encrypted records and works out how much trial time is left.
 * Each record is mirrored as a file under the user's application-data folder and as a binary value
 * under HKEY_CURRENT_USER. A timestamp record is written by the public SaveData and read by
 * LoadData. A protected record holds a remaining amount and the moment it was last saved, and is
 * rebuilt from the timestamp record or advanced from its own previous value. Loading reconciles
 * the two copies, repairing a missing or invalid one from the other. GetRateWeekTrialTimeRemained
 * rewrites the protected record and re-arms a shared timer whose callback calls it again.
 */
using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using ElbeTor.DalriTor.Store;
using ElbeTor.VelvoDor.TimeProvider;
using ElbeTor.VelvoDor.TimerProvider;
using Microsoft.Win32;

namespace App
{
	internal class TrialTimeStampStore : ITimeStampStore
	{
		/// <summary>
		/// Subkey name appended under a fixed registry root, and also part of the config folder
		/// name built by ConfigFilePath, so the file and registry copies of a record share one name
		/// base.
		/// </summary>
		public string RegistryPath;

		private string ConfigFolder;

		private string TimestampFileName;

		private string TimestampRegistryKey;

		private string ProtectedFileName;

		private string ProtectedRegistryKey;

		/// <summary>
		/// Index map giving the record position of each digit of the first tuple item (the stamp);
		/// it needs at least as many entries as that number has digits, and encoding and decoding
		/// must use the same map.
		/// </summary>
		private byte[] _BinaryMapBack;

		/// <summary>
		/// Index map for the digits of the second tuple item; it must not overlap the positions in
		/// _BinaryMapBack or the length and hash slots, or one value would overwrite another.
		/// </summary>
		private byte[] _BinaryMap;

		/// <summary>
		/// Backing field for the lazily created Instance singleton.
		/// </summary>
		private static ITimeStampStore _instance;

		private static ITimeProvider _timeProvider;

		private static ITimer _timer;

		public Tuple<long, long> LoadData()
		{
			return this.LoadData(this.TimestampRegistryKey, this.TimestampFileName);
		}

		public void ExpireTrial()
		{
			this.ExpireTrials(this.TimestampRegistryKey, this.TimestampFileName);
		}

		/// <summary>
		/// The trailing GetTrialTimeRemained call runs only for its side effects: it re-syncs the
		/// protected record and re-arms the timer after the new timestamp is stored. Its return
		/// value is discarded.
		/// </summary>
		public void SaveData(long timeStamp, long period, bool rewrite = false)
		{
			this.SaveData(timeStamp, period, this.TimestampRegistryKey, this.TimestampFileName, rewrite);
			this.GetTrialTimeRemained(ConstantTable.GetInt32(6940) != 0);
		}

		public long GetTrialTimeRemained()
		{
			return this.GetTrialTimeRemained(ConstantTable.GetInt32(6944) != 0);
		}

		/// <summary>
		/// When the protected record fails the primary check, or when isInWindow asks for a
		/// refresh, the protected record is rebuilt from the timestamp record first. If that
		/// rebuild fails, a table constant is returned instead of a computed remainder.
		/// </summary>
		private long GetTrialTimeRemained(bool isInWindow)
		{
			if (!this.IsProtectedInPrimary(this.ProtectedRegistryKey, this.ProtectedFileName))
			{
				if (!this.SyncProtectedTimestamp())
				{
					return ConstantTable.GetInt32(6948);
				}
			}
			else if (isInWindow)
			{
				if (!this.SyncProtectedTimestamp())
				{
					return ConstantTable.GetInt32(6952);
				}
			}
			return this.GetRateWeekTrialTimeRemained();
		}

		/// <summary>
		/// Reads the current time through the replaceable TimeProvider, so GetNowMilliseconds and
		/// every remaining-time calculation follow whatever provider is installed.
		/// </summary>
		public DateTime UtcNow()
		{
			DateTimeOffset now = InstanceHolder099.GetNow(TrialTimeStampStore.TimeProvider);
			return now.UtcDateTime;
		}

		public static ITimeStampStore Instance
		{
			get
			{
				if (TrialTimeStampStore._instance != null)
				{
					return TrialTimeStampStore._instance;
				}
				TrialTimeStampStore._instance = new TrialTimeStampStore();
				return TrialTimeStampStore._instance;
			}
		}

		/// <summary>
		/// Created on first read if unset; assigning a value replaces the clock used by UtcNow for
		/// every instance.
		/// </summary>
		public static ITimeProvider TimeProvider
		{
			get
			{
				if (TrialTimeStampStore._timeProvider == null)
				{
					TrialTimeStampStore._timeProvider = TimeProviderHolder.Create();
				}
				return TrialTimeStampStore._timeProvider;
			}
			set
			{
				TrialTimeStampStore._timeProvider = value;
			}
		}

		/// <summary>
		/// Shared timer that _RestartTimerForWeekTrial starts or stops. Assigning it replaces the
		/// timer for all later restarts.
		/// </summary>
		public static ITimer Timer
		{
			get
			{
				if (TrialTimeStampStore._timer == null)
				{
					TrialTimeStampStore._timer = Holder059.Create();
				}
				return TrialTimeStampStore._timer;
			}
			set
			{
				TrialTimeStampStore._timer = value;
			}
		}

		/// <summary>
		/// Reads both copies of the timestamp record and picks the one to trust. If both exist and
		/// match byte for byte, that shared copy is decoded. If they differ, a valid file copy wins
		/// and is copied to the registry; failing that, a valid registry copy wins and is copied to
		/// the file. Any other case with data present yields CreateDefaultTimestamp. Only when
		/// neither copy exists does it return the fixed sentinel pair.
		/// </summary>
		private Tuple<long, long> LoadData(string registryKeyName, string fileName)
		{
			byte[] data = new byte[0];
			byte[] regData = new byte[0];
			bool foundInFile = false;
			bool foundInRegistry = false;
			FileInfo fileInfo = new FileInfo(this.ConfigFilePath(fileName));
			if (fileInfo.Exists)
			{
				// FileShare.ReadWrite lets the read proceed while another handle has the file open
				// for writing.
				FileStream fileStream = new FileStream(this.ConfigFilePath(fileName), FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
				try
				{
					foundInFile = true;
					data = new byte[fileStream.Length];
					fileStream.Read(data, 0, data.Length);
				}
				finally
				{
					fileStream.Dispose();
				}
			}
			// LoadFromRegistry returns null when the key is absent or the value is not a byte
			// array, and that null is what marks the registry copy as not found.
			regData = this.LoadFromRegistry(registryKeyName);
			if (regData != null)
			{
				foundInRegistry = true;
			}
			if (foundInFile && foundInRegistry)
			{
				// Content is compared only when lengths match, so a length mismatch alone routes
				// to the repair branches below.
				bool sameLen = data.Length == regData.Length;
				bool contentMatch = true;
				if (sameLen)
				{
					for (int i = 0; i < data.Length; i++)
					{
						contentMatch &= (regData[i] == data[i]);
					}
				}
				if (contentMatch & sameLen)
				{
					if (this.IsDataValid(data))
					{
						return this.DecodeFormattedData(data);
					}
					return this.CreateDefaultTimestamp();
				}
				if (this.IsDataValid(data))
				{
					this._WriteToReg(registryKeyName, data);
					return this.DecodeFormattedData(data);
				}
				if (this.IsDataValid(regData))
				{
					this._WriteToFile(regData, fileName, ConstantTable.GetInt32(7000) != 0);
					return this.DecodeFormattedData(regData);
				}
				return this.CreateDefaultTimestamp();
			}
			if (foundInRegistry)
			{
				if (this.IsDataValid(regData))
				{
					this._WriteToFile(regData, fileName, ConstantTable.GetInt32(7004) != 0);
					return this.DecodeFormattedData(regData);
				}
				return this.CreateDefaultTimestamp();
			}
			if (foundInFile)
			{
				if (this.IsDataValid(data))
				{
					this._WriteToReg(registryKeyName, data);
					return this.DecodeFormattedData(data);
				}
				return this.CreateDefaultTimestamp();
			}
			return new Tuple<long, long>(ConstantTable.GetInt32(7008), ConstantTable.GetInt32(7012));
		}

		/// <summary>
		/// Builds a record from random filler, overwrites chosen positions with the decimal digits
		/// of both numbers and their lengths, and appends a hash of a fixed range. The result is
		/// sealed with the machine-derived passphrase and written to both stores. Round trip:
		/// nowTime comes back as Item1 and time as Item2. Every character placed here must be a hex
		/// digit, because HexToString later parses it with NumberStyles.HexNumber. A negative value
		/// would insert a minus sign that cannot be parsed.
		/// </summary>
		private void SaveData(long nowTime, long time, string registryKeyName, string fileName, bool rewrite = false)
		{
			byte[] data = new byte[ConstantTable.GetInt32(7016)];
			using (RandomNumberGenerator random = RandomNumberGenerator.Create())
			{
				random.GetBytes(data);
			}
			string randomHex = "";
			foreach (byte b in data)
			{
				randomHex += b.ToString(StringTable.Get(15586));
			}
			byte[] bytes = SharedHolder128.GetEncoding().GetBytes(randomHex);
			string stampDigits = nowTime.ToString();
			string periodDigits = time.ToString();
			string stampLengthHex = stampDigits.Length.ToString(StringTable.Get(15586));
			string periodLengthHex = periodDigits.Length.ToString(StringTable.Get(15586));
			// Each length is stored as two characters of its formatted text at fixed slots, which
			// the decoders read back at the matching slots.
			bytes[ConstantTable.GetInt32(7028)] = (byte)periodLengthHex[ConstantTable.GetInt32(7032)];
			bytes[ConstantTable.GetInt32(7036)] = (byte)periodLengthHex[ConstantTable.GetInt32(7040)];
			bytes[ConstantTable.GetInt32(7044)] = (byte)stampLengthHex[ConstantTable.GetInt32(7048)];
			bytes[ConstantTable.GetInt32(7052)] = (byte)stampLengthHex[ConstantTable.GetInt32(7056)];
			for (int j = 0; j < stampDigits.Length; j++)
			{
				bytes[this._BinaryMapBack[j]] = (byte)stampDigits[j];
			}
			for (int k = 0; k < periodDigits.Length; k++)
			{
				bytes[this._BinaryMap[k]] = (byte)periodDigits[k];
			}
			// The hashed range must include the digit and length slots and exclude the slot where
			// the hash text is stored. IsDataValid recomputes over its own range and must agree
			// with this one.
			byte[] hash = CacheHolder.CreateHashAlgorithm().ComputeHash(bytes, ConstantTable.GetInt32(7076), ConstantTable.GetInt32(7080));
			StringBuilder stringBuilder = new StringBuilder();
			for (int i = 0; i < hash.Length; i++)
			{
				stringBuilder.Append(hash[i].ToString(StringTable.Get(6435)));
			}
			byte[] hashBytes = SharedHolder128.GetEncoding().GetBytes(stringBuilder.ToString());
			for (int i = 0; i < hashBytes.Length; i++)
			{
				bytes[ConstantTable.GetInt32(7096) + i] = hashBytes[i];
			}
			string hexText = this.HexToString(SharedHolder128.GetEncoding().GetString(bytes));
			// The shared encryptor's passphrase is set just before use, since other methods
			// reassign it. The stored bytes come from the Decrypt call here, and readers recover
			// the text by calling Encrypt with the same passphrase, so a record only reads back
			// under the same machine SID.
			AesEncryptor.Instance.Passphrase = InstanceHolder100.ToText(MachineIdentity.MachineSid).Replace(StringTable.Get(412), "").Substring(ConstantTable.GetInt32(7104), ConstantTable.GetInt32(7108));
			byte[] encoded = StreamUtil.ReadAllBytes(AesEncryptor.Instance.Decrypt(StreamUtil.ToStream(hexText, TextEncodingHolder115.TextEncoding)), ConstantTable.GetInt32(7112) != 0);
			this.WriteToRegistryAndFile(encoded, registryKeyName, fileName, rewrite);
		}

		/// <summary>
		/// Same reconciliation as LoadData, but for the protected record: it decodes with
		/// DecodeProtectedData and returns fixed table pairs, not a fresh default, whenever no
		/// usable copy exists.
		/// </summary>
		private Tuple<long, long> LoadDataWindow(string registryKeyName, string fileName)
		{
			byte[] data = new byte[0];
			byte[] regData = new byte[0];
			bool foundInFile = false;
			bool foundInRegistry = false;
			FileInfo fileInfo = new FileInfo(this.ConfigFilePath(fileName));
			if (fileInfo.Exists)
			{
				FileStream fileStream = new FileStream(this.ConfigFilePath(fileName), FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
				try
				{
					foundInFile = true;
					data = new byte[fileStream.Length];
					fileStream.Read(data, 0, data.Length);
				}
				finally
				{
					fileStream.Dispose();
				}
			}
			regData = this.LoadFromRegistry(registryKeyName);
			if (regData != null)
			{
				foundInRegistry = true;
			}
			if (foundInFile && foundInRegistry)
			{
				bool sameLen = data.Length == regData.Length;
				bool contentMatch = true;
				if (sameLen)
				{
					for (int i = 0; i < data.Length; i++)
					{
						contentMatch &= (regData[i] == data[i]);
					}
				}
				if (contentMatch & sameLen)
				{
					if (this.IsDataValid(data))
					{
						return this.DecodeProtectedData(data);
					}
					return new Tuple<long, long>(ConstantTable.GetInt32(7160), ConstantTable.GetInt32(7164));
				}
				if (this.IsDataValid(data))
				{
					this._WriteToReg(registryKeyName, data);
					return this.DecodeProtectedData(data);
				}
				if (this.IsDataValid(regData))
				{
					this._WriteToFile(regData, fileName, ConstantTable.GetInt32(7168) != 0);
					return this.DecodeProtectedData(regData);
				}
				return new Tuple<long, long>(ConstantTable.GetInt32(7172), ConstantTable.GetInt32(7176));
			}
			if (foundInRegistry)
			{
				if (this.IsDataValid(regData))
				{
					this._WriteToFile(regData, fileName, ConstantTable.GetInt32(7180) != 0);
					return this.DecodeProtectedData(regData);
				}
				return new Tuple<long, long>(ConstantTable.GetInt32(7184), ConstantTable.GetInt32(7188));
			}
			if (foundInFile)
			{
				if (this.IsDataValid(data))
				{
					this._WriteToReg(registryKeyName, data);
					return this.DecodeProtectedData(data);
				}
				return new Tuple<long, long>(ConstantTable.GetInt32(7192), ConstantTable.GetInt32(7196));
			}
			return new Tuple<long, long>(ConstantTable.GetInt32(7200), ConstantTable.GetInt32(7204));
		}

		/// <summary>
		/// Reverses SaveData for the protected record. It unseals the bytes, re-expands each
		/// character to its formatted text, reads the two lengths, then gathers each number's
		/// digits through the index maps. Any exception, such as a bad length or non-digit text, is
		/// logged and turned into a fixed fallback pair.
		/// </summary>
		private Tuple<long, long> DecodeProtectedData(byte[] paddedData)
		{
			Tuple<long, long> result;
			try
			{
				if (!this.IsDataValid(paddedData))
				{
					return new Tuple<long, long>(ConstantTable.GetInt32(7208), ConstantTable.GetInt32(7212));
				}
				AesEncryptor.Instance.Passphrase = InstanceHolder100.ToText(MachineIdentity.MachineSid).Replace(StringTable.Get(412), "").Substring(ConstantTable.GetInt32(7216), ConstantTable.GetInt32(7220));
				byte[] decrypted = StreamUtil.ReadAllBytes(AesEncryptor.Instance.Encrypt(StreamUtil.ToStream(paddedData)), ConstantTable.GetInt32(7224) != 0);
				string recordText = this.ToHexString(SharedHolder128.GetEncoding().GetString(decrypted));
				byte[] record = SharedHolder128.GetEncoding().GetBytes(recordText);
				// The two length characters are parsed in the base taken from the table, matching
				// the format used to write them in SaveData.
				int periodLength = Convert.ToInt32(((char)record[ConstantTable.GetInt32(7228)]).ToString() + ((char)record[ConstantTable.GetInt32(7232)]).ToString(), ConstantTable.GetInt32(7236));
				string periodDigits = "";
				int stampLength = Convert.ToInt32(((char)record[ConstantTable.GetInt32(7240)]).ToString() + ((char)record[ConstantTable.GetInt32(7244)]).ToString(), ConstantTable.GetInt32(7248));
				string stampDigits = "";
				for (int i = 0; i < periodLength; i++)
				{
					periodDigits += ((char)record[this._BinaryMap[i]]).ToString();
				}
				for (int j = 0; j < stampLength; j++)
				{
					stampDigits += ((char)record[this._BinaryMapBack[j]]).ToString();
				}
				result = new Tuple<long, long>(Convert.ToInt64(stampDigits), Convert.ToInt64(periodDigits));
			}
			catch
			{
				ErrorLogger.Log(StringTable.Get(15684));
				result = new Tuple<long, long>(ConstantTable.GetInt32(7268), ConstantTable.GetInt32(7272));
			}
			return result;
		}

		/// <summary>
		/// The file is written before the registry. The rewrite flag only affects the file, because
		/// _WriteToReg always overwrites.
		/// </summary>
		private void WriteToRegistryAndFile(byte[] data, string registryKeyName, string fileName, bool rewrite = false)
		{
			this._WriteToFile(data, fileName, rewrite);
			this._WriteToReg(registryKeyName, data);
		}

		private void _WriteToFile(byte[] data, string fileName, bool rewrite = false)
		{
			// Non-short-circuit OR: an existing file is kept unless rewrite is set, so repairs
			// that pass a false flag fill in a missing file without touching a present one.
			if (!File.Exists(this.ConfigFilePath(fileName)) | rewrite)
			{
				try
				{
					string path = this.ConfigFilePath(fileName);
					File.WriteAllBytes(path, data);
					// Access on the newly written file is narrowed through LicenseStore. Write or
					// restriction failures are logged and swallowed, so callers never see them.
					LicenseStore.RestrictFileAccess(path);
				}
				catch
				{
					ErrorLogger.Log(StringTable.Get(15757));
				}
			}
		}

		private void _WriteToReg(string registryKeyName, byte[] data)
		{
			// Opened writable; if the subkey is missing it is created, and a failure to create
			// leaves registryKey null so the write is skipped after logging.
			RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(RegistryPathBuilder.Combine(StringTable.Get(832), this.RegistryPath), true);
			if (registryKey == null)
			{
				try
				{
					registryKey = Registry.CurrentUser.CreateSubKey(RegistryPathBuilder.Combine(StringTable.Get(832), this.RegistryPath));
				}
				catch
				{
					ErrorLogger.Log(StringTable.Get(6440));
				}
			}
			if (registryKey != null)
			{
				try
				{
					registryKey.SetValue(registryKeyName, data, RegistryValueKind.Binary);
				}
				catch
				{
					ErrorLogger.Log(StringTable.Get(6499));
				}
				finally
				{
					// The key is closed in finally so it is released even when SetValue throws.
					registryKey.Close();
				}
			}
		}

		private byte[] LoadFromRegistry(string registryKeyName)
		{
			RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(RegistryPathBuilder.Combine(StringTable.Get(832), this.RegistryPath), ConstantTable.GetInt32(7288) != 0);
			if (registryKey == null)
			{
				return null;
			}
			// The as-cast yields null for any non-binary value, which callers treat the same as a
			// missing value.
			byte[] result = registryKey.GetValue(registryKeyName, ObjectHolder39.Value) as byte[];
			registryKey.Close();
			return result;
		}

		/// <summary>
		/// Parses successive fixed-width slices as hex numbers and emits one char per slice. The
		/// loop stops once fewer characters remain than the table width, so a trailing partial
		/// slice is dropped. A non-hex character throws a FormatException.
		/// </summary>
		private string HexToString(string hexText)
		{
			StringBuilder stringBuilder = new StringBuilder();
			int index = 0;
			while (index <= hexText.Length - ConstantTable.GetInt32(7308))
			{
				stringBuilder.Append(Convert.ToChar(byte.Parse(hexText.Substring(index, ConstantTable.GetInt32(7296)), NumberStyles.HexNumber)).ToString());
				index += ConstantTable.GetInt32(7304);
			}
			return stringBuilder.ToString();
		}

		/// <summary>
		/// Inverse of HexToString for reading: each char's numeric value is formatted with the
		/// table format string. Convert.ToByte throws for chars above 255, which the callers' catch
		/// blocks absorb.
		/// </summary>
		private string ToHexString(string text)
		{
			StringBuilder stringBuilder = new StringBuilder();
			for (int i = 0; i < text.Length; i++)
			{
				byte value = Convert.ToByte(text[i]);
				stringBuilder.Append(value.ToString(StringTable.Get(15586)));
			}
			return stringBuilder.ToString();
		}

		/// <summary>
		/// Same decoding as DecodeProtectedData but for the timestamp record. On failure it falls
		/// back to CreateDefaultTimestamp, and only if that also throws does it use a fixed pair.
		/// </summary>
		private Tuple<long, long> DecodeFormattedData(byte[] paddedData)
		{
			Tuple<long, long> result;
			try
			{
				if (!this.IsDataValid(paddedData))
				{
					return this.CreateDefaultTimestamp();
				}
				AesEncryptor.Instance.Passphrase = InstanceHolder100.ToText(MachineIdentity.MachineSid).Replace(StringTable.Get(412), "").Substring(ConstantTable.GetInt32(7320), ConstantTable.GetInt32(7324));
				byte[] decrypted = StreamUtil.ReadAllBytes(AesEncryptor.Instance.Encrypt(StreamUtil.ToStream(paddedData)), ConstantTable.GetInt32(7328) != 0);
				string recordText = this.ToHexString(SharedHolder128.GetEncoding().GetString(decrypted));
				byte[] record = SharedHolder128.GetEncoding().GetBytes(recordText);
				int periodLength = Convert.ToInt32(((char)record[ConstantTable.GetInt32(7332)]).ToString() + ((char)record[ConstantTable.GetInt32(7336)]).ToString(), ConstantTable.GetInt32(7340));
				string periodDigits = "";
				int stampLength = Convert.ToInt32(((char)record[ConstantTable.GetInt32(7344)]).ToString() + ((char)record[ConstantTable.GetInt32(7348)]).ToString(), ConstantTable.GetInt32(7352));
				string stampDigits = "";
				for (int i = 0; i < periodLength; i++)
				{
					periodDigits += ((char)record[this._BinaryMap[i]]).ToString();
				}
				for (int j = 0; j < stampLength; j++)
				{
					stampDigits += ((char)record[this._BinaryMapBack[j]]).ToString();
				}
				result = new Tuple<long, long>(Convert.ToInt64(stampDigits), Convert.ToInt64(periodDigits));
			}
			catch
			{
				ErrorLogger.Log(StringTable.Get(15684));
				try
				{
					result = this.CreateDefaultTimestamp();
				}
				catch
				{
					result = new Tuple<long, long>(ConstantTable.GetInt32(7372), ConstantTable.GetInt32(7376));
				}
			}
			return result;
		}

		/// <summary>
		/// Unseals the bytes and checks two things. First, the re-expanded record must have the
		/// exact expected length. Second, the hash text stored inside it must equal a hash
		/// recomputed over the record's fixed range. Null input, a length mismatch, or any
		/// exception returns a table-chosen flag. The comparison accumulates with &amp;= over every
		/// byte and does not stop at the first mismatch.
		/// </summary>
		private bool IsDataValid(byte[] bytes)
		{
			try
			{
				if (bytes == null)
				{
					return ConstantTable.GetInt32(7380) != 0;
				}
				AesEncryptor.Instance.Passphrase = InstanceHolder100.ToText(MachineIdentity.MachineSid).Replace(StringTable.Get(412), "").Substring(ConstantTable.GetInt32(7384), ConstantTable.GetInt32(7388));
				byte[] decrypted = StreamUtil.ReadAllBytes(AesEncryptor.Instance.Encrypt(StreamUtil.ToStream(bytes)), ConstantTable.GetInt32(7392) != 0);
				string recordText = this.ToHexString(SharedHolder128.GetEncoding().GetString(decrypted));
				byte[] record = SharedHolder128.GetEncoding().GetBytes(recordText);
				if (record.Length != ConstantTable.GetInt32(7396))
				{
					return ConstantTable.GetInt32(7400) != 0;
				}
				bool result = ConstantTable.GetInt32(7404) != 0;
				try
				{
					byte[] storedHash = new byte[ConstantTable.GetInt32(7408)];
					Array.Copy(record, ConstantTable.GetInt32(7412), storedHash, ConstantTable.GetInt32(7416), ConstantTable.GetInt32(7420));
					// The stored hash was written as formatted text, so it is packed back to chars
					// with HexToString before the bytes are compared with the fresh hash.
					string hashText = this.HexToString(SharedHolder128.GetEncoding().GetString(storedHash));
					byte[] expected = new byte[ConstantTable.GetInt32(7424)];
					for (int i = 0; i < ConstantTable.GetInt32(7436); i++)
					{
						expected[i] = Convert.ToByte(hashText[i]);
					}
					byte[] actual = CacheHolder.CreateHashAlgorithm().ComputeHash(record, ConstantTable.GetInt32(7440), ConstantTable.GetInt32(7444));
					for (int j = 0; j < ConstantTable.GetInt32(7456); j++)
					{
						result &= (expected[j] == actual[j]);
					}
				}
				catch
				{
					result = ConstantTable.GetInt32(7460) != 0;
				}
				return result;
			}
			catch
			{
				return ConstantTable.GetInt32(7464) != 0;
			}
		}

		/// <summary>
		/// Produces the first item as milliseconds between local DateTime.Now and a fixed local
		/// date, minus a table offset, paired with a fixed second item. It is the fallback when a
		/// timestamp record exists but cannot be trusted.
		/// </summary>
		private Tuple<long, long> CreateDefaultTimestamp()
		{
			TimeSpan timeSpan = DateTime.Now - new DateTime(ConstantTable.GetInt32(7468), ConstantTable.GetInt32(7472), ConstantTable.GetInt32(7476), ConstantTable.GetInt32(7480), ConstantTable.GetInt32(7484), ConstantTable.GetInt32(7488), ConstantTable.GetInt32(7492), DateTimeKind.Local);
			return new Tuple<long, long>((long)timeSpan.TotalMilliseconds - ConstantTable.GetInt32(7500), ConstantTable.GetInt32(7504));
		}

		/// <summary>
		/// If the stored record holds either sentinel value, a fresh default record is saved in its
		/// place. Otherwise, when the stored stamp lies in the future relative to the current
		/// local-clock milliseconds, the record is rewritten with its stamp moved back by its
		/// stored period. A stamp already in the past is left unchanged.
		/// </summary>
		private void ExpireTrials(string registryKeyName, string fileName)
		{
			Tuple<long, long> tuple = this.LoadData(registryKeyName, fileName);
			if (tuple.Item1 == ConstantTable.GetInt32(7508) || tuple.Item2 == ConstantTable.GetInt32(7512))
			{
				Tuple<long, long> tuple2 = this.CreateDefaultTimestamp();
				this.SaveData(tuple2.Item1, tuple2.Item2, registryKeyName, fileName, ConstantTable.GetInt32(7516) != 0);
				return;
			}
			TimeSpan timeSpan = DateTime.Now - new DateTime(ConstantTable.GetInt32(7520), ConstantTable.GetInt32(7524), ConstantTable.GetInt32(7528), ConstantTable.GetInt32(7532), ConstantTable.GetInt32(7536), ConstantTable.GetInt32(7540), ConstantTable.GetInt32(7544), DateTimeKind.Local);
			if ((long)timeSpan.TotalMilliseconds < tuple.Item1)
			{
				this.SaveData(tuple.Item1 - tuple.Item2, ConstantTable.GetInt32(7552), registryKeyName, fileName, ConstantTable.GetInt32(7556) != 0);
			}
		}

		/// <summary>
		/// Builds the folder under ApplicationData from ConfigFolder, RegistryPath and a table
		/// suffix, creating it if absent; a creation failure is only logged, so later file access
		/// may still fail.
		/// </summary>
		private string ConfigFilePath(string fileName)
		{
			string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), string.Concat(this.ConfigFolder, this.RegistryPath, StringTable.Get(8383)));
			if (!Directory.Exists(path))
			{
				try
				{
					Directory.CreateDirectory(path);
				}
				catch
				{
					ErrorLogger.Log(StringTable.Get(32));
				}
			}
			return Path.Combine(path, fileName);
		}

		/// <summary>
		/// Returns an empty array when the file is absent, which IsDataValid then rejects by the
		/// length check or an exception.
		/// </summary>
		private byte[] LoadFromFile(string fileName)
		{
			byte[] data = new byte[0];
			FileInfo fileInfo = new FileInfo(this.ConfigFilePath(fileName));
			if (fileInfo.Exists)
			{
				FileStream fileStream = new FileStream(this.ConfigFilePath(fileName), FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
				try
				{
					data = new byte[fileStream.Length];
					fileStream.Read(data, 0, data.Length);
				}
				finally
				{
					fileStream.Dispose();
				}
			}
			return data;
		}

		/// <summary>
		/// Validates the file and registry copies independently. When exactly one copy is valid it
		/// is copied over the other. The returned flag for each of the four cases comes from the
		/// table.
		/// </summary>
		private bool IsProtectedInPrimary(string registryKeyName, string fileName)
		{
			byte[] fileData = this.LoadFromFile(fileName);
			byte[] registryData = this.LoadFromRegistry(registryKeyName);
			bool fileValid = this.IsDataValid(fileData);
			bool registryValid = this.IsDataValid(registryData);
			if (fileValid && registryValid)
			{
				return ConstantTable.GetInt32(7580) != 0;
			}
			if (!fileValid && registryValid)
			{
				this._WriteToFile(registryData, fileName, ConstantTable.GetInt32(7588) != 0);
				return ConstantTable.GetInt32(7592) != 0;
			}
			if (fileValid && !registryValid)
			{
				this._WriteToReg(registryKeyName, fileData);
				return ConstantTable.GetInt32(7596) != 0;
			}
			return ConstantTable.GetInt32(7600) != 0;
		}

		/// <summary>
		/// Rebuilds the protected record from the timestamp record and returns a table flag telling
		/// whether it did. Example on the plain path: Item1 9000, Item2 6000, now 4000. Then
		/// remained = 9000 - 4000 = 5000 and elapsed = 3000, which is not above now, so 5000 is
		/// saved with now as the save time.
		/// </summary>
		private bool SyncProtectedTimestamp()
		{
			if (this.IsProtectedInPrimary(this.TimestampRegistryKey, this.TimestampFileName))
			{
				Tuple<long, long> tuple = this.LoadData(this.TimestampRegistryKey, this.TimestampFileName);
				if (tuple.Item1 == ConstantTable.GetInt32(7604) || tuple.Item2 == ConstantTable.GetInt32(7608))
				{
					return ConstantTable.GetInt32(7612) != 0;
				}
				long trialEnd = tuple.Item1;
				long now = this.GetNowMilliseconds();
				long remained = trialEnd - now;
				long elapsed = trialEnd - tuple.Item2;
				if (elapsed > now)
				{
					double days = Convert.ToDouble((elapsed - now) / ConstantTable.GetInt64(7616));
					remained = Convert.ToInt64(tuple.Item2 - days * ConstantTable.GetInt64(7624));
				}
				// Values below the table floor are clamped up to a table value before saving.
				if (remained < ConstantTable.GetInt32(7632))
				{
					remained = ConstantTable.GetInt32(7636);
				}
				this.SaveData(remained, now, this.ProtectedRegistryKey, this.ProtectedFileName, ConstantTable.GetInt32(7640) != 0);
				return ConstantTable.GetInt32(7644) != 0;
			}
			return ConstantTable.GetInt32(7648) != 0;
		}

		/// <summary>
		/// Loads the protected record (remaining, last-saved) and requires the timestamp record to
		/// be present too. Normally the time since the last save is subtracted. Example: remaining
		/// 10000, last saved 4000, now 7000 gives 10000 - 3000 = 7000. If the save time lies ahead
		/// of now, a scaled amount is deducted instead. The result is clamped, saved with now as
		/// the new save time, and used to re-arm the timer.
		/// </summary>
		private long GetRateWeekTrialTimeRemained()
		{
			long result;
			Tuple<long, long> tuple = this.LoadDataWindow(this.ProtectedRegistryKey, this.ProtectedFileName);
			if (tuple.Item1 == ConstantTable.GetInt32(7656) || tuple.Item2 == ConstantTable.GetInt32(7660))
			{
				return ConstantTable.GetInt32(7664);
			}
			Tuple<long, long> tuple2 = this.LoadData(this.TimestampRegistryKey, this.TimestampFileName);
			if (tuple2.Item1 == ConstantTable.GetInt32(7668) || tuple2.Item2 == ConstantTable.GetInt32(7672))
			{
				return ConstantTable.GetInt32(7676);
			}
			long now = this.GetNowMilliseconds();
			result = tuple.Item1;
			long lastSaved = tuple.Item2;
			if (lastSaved > now)
			{
				// Long division happens first, so only whole units of the table divisor count
				// toward the deduction.
				double days = Convert.ToDouble((lastSaved - now) / ConstantTable.GetInt64(7680));
				result = Convert.ToInt64(tuple.Item1 - days * ConstantTable.GetInt64(7688));
			}
			else
			{
				long elapsed = now - lastSaved;
				result = tuple.Item1 - elapsed;
			}
			if (result < ConstantTable.GetInt32(7696))
			{
				result = ConstantTable.GetInt32(7700);
			}
			this.SaveData(result, now, this.ProtectedRegistryKey, this.ProtectedFileName, ConstantTable.GetInt32(7704) != 0);
			this._RestartTimerForWeekTrial(result);
			// Results below the table threshold are still saved and passed to the timer, but
			// callers get a fixed value instead.
			if (result >= ConstantTable.GetInt32(7708))
			{
				return result;
			}
			return ConstantTable.GetInt32(7712);
		}

		/// <summary>
		/// Milliseconds from a fixed date to UtcNow, on the same scale SaveData stores, so the
		/// stored values and now can be subtracted directly.
		/// </summary>
		private long GetNowMilliseconds()
		{
			TimeSpan timeSpan = this.UtcNow() - new DateTime(ConstantTable.GetInt32(7716), ConstantTable.GetInt32(7720), ConstantTable.GetInt32(7724), ConstantTable.GetInt32(7728), ConstantTable.GetInt32(7732), ConstantTable.GetInt32(7736), ConstantTable.GetInt32(7740), DateTimeKind.Local);
			return (long)timeSpan.TotalMilliseconds;
		}

		/// <summary>
		/// Stops the shared timer when the remainder is at or below the table floor. Otherwise it
		/// starts the timer with one of two table due times, chosen by whether the remainder is
		/// under a threshold. The callback is reassigned on every call and points back into
		/// GetRateWeekTrialTimeRemained.
		/// </summary>
		private void _RestartTimerForWeekTrial(long remainTime)
		{
			if (remainTime <= ConstantTable.GetInt32(7748))
			{
				Holder134.Stop(TrialTimeStampStore.Timer);
				return;
			}
			int dueTime;
			if (remainTime < ConstantTable.GetInt32(7756))
			{
				dueTime = ConstantTable.GetInt32(7760);
			}
			else
			{
				dueTime = ConstantTable.GetInt32(7764);
			}
			DefaultHolder133.Start(TrialTimeStampStore.Timer, dueTime);
			TimerCallbackHolder.SetCallback(TrialTimeStampStore.Timer, new Action(this._WriteTimeStamp));
		}

		/// <summary>
		/// Timer callback: recomputes and re-saves the remainder, which re-arms or stops the timer
		/// in turn.
		/// </summary>
		private void _WriteTimeStamp()
		{
			this.GetRateWeekTrialTimeRemained();
		}
	}
}
