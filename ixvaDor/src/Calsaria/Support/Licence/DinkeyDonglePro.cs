/*
 * Implements the LicenceBase checks against a hardware dongle reached through a native library
 * found in the directory licenceDllPath. Most status getters call ProtCheck, which fills the
 * shared DRIS record and calls the library's DDProtCheck through DinkeyDongleProWrapper. If that
 * call fails and a second wrapper exists, ProtCheck retries through it, then checks the product
 * code, serial number and return code written back into the record. CheckLicence calls
 * ProtCheckWithAlg instead, which also sends random variables and compares the dongle's algorithm
 * answer with a local computation. Both checks share one ProtectionCheckSkipHelper, so any call
 * within 200 ms of the last real query returns the cached code.
 */
using System;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using Calsaria.Support.IO;
using ixvaDor.Properties;

namespace Calsaria.Support.Licence
{
    public class DinkeyDonglePro : LicenceBase
    {
        /// <summary>
        /// Negative values come from this class's own checks after a successful library call.
        /// Values from 400 up are return values of DDProtCheck, cast straight into this enum, so a
        /// code not listed here still keeps its numeric value.
        /// </summary>
        public enum ErrorCodes
        {
            //Internal Errors (Generic Dinkey)
            NO_ERROR = 0,
            GENERIC_ERROR = -1,
            ALGORITHM_RESULT_INVALID = -2,
            SDSN_INVALID = -3,
            PRODUCT_CODE_INVALID = -4,

            //Standard Errors (Generic Dinkey)
            NOT_ENOUGH_MEMORY = 400,
            NO_DONGLES_DETECTED = 401,
            TOO_MANY_DONGLES_DETECTED = 402,
            WRONG_TYPE_OF_DONGLE = 403,
            WRONG_DONGLE_MODEL = 404,
            DEMO_DONGLE_ON_NON_DEMO_SOFTWARE = 405,
            NON_DEMO_DONGLE_ON_DEMO_SOFTWARE = 406,
            DONGLE_FROM_ANOTHER_COMPANY = 407,
            SERIAL_NUMBER_OUT_OF_RANGE = 408,
            DONGLE_NOT_PROGRAMMED = 409,
            UNEXPECTED_RUNTIME_CODE = 410,
            CANNOT_FIND_LICENCE = 411,
            DRIS_INVALID = 412,
            PROGRAM_NOT_PROTECTED_WITH_DINKEY_ADD = 413,
            DRIS_TOO_SMALL = 414,
            DRIS_TOO_LARGE = 415,
            OPERATING_SYSTEM_NOT_SUPPORTED = 416,
            DRIS_BAD_PARAMETER_OR_ENCRYPTION_NOT_SET = 417,
            CONTRADICTIONARY_FLAG_VALUES = 418,
            CLOCK_HAS_BEEN_TAMPERED_WITH = 419,
            EXECUTION_COUNTER_DOWN_TO_ZERO = 420,
            CANNOT_DECREMENT_EXECUTION_COUNT = 421,
            EXPIRY_DATE_REACHED = 422,
            TOO_MANY_NETWORK_USERS = 423,
            READ_WRITE_BEYOND_DATA_AREA_BOUNDS = 424,
            USER_DATA_ENCRYPTION_CHUNK_TOO_LARGE = 425,
            ALGORITHM_DOES_NOT_EXIST = 426,
            ALGORITHM_DIVISION_BY_ZERO = 427,
            FEATURE_NOT_IMPLEMENTED = 428,
            ALT_LICENCE_NAME_NOT_NULL_TERMINATED = 429,
            REQUIRED_DLL_MISSING = 431,
            DINKEY_FD_SERVICE_NOT_INSTALLED = 432,
            DINKEY_SERVER_NOT_DETECTED = 435,
            DINKEY_SERVER_CONNECTION_LOST = 436,
            DINKEY_SERVER_REQUIRES_UPDATE = 437,
            NO_VALID_NETWORK_DONGLE_DETECTED = 439,
            PROGRAM_NOT_PROTECTED_BY_DONGLE = 440,
            DINKEY_SERVER_BUSY = 441,
            DO_NOT_DELETE_FILE_DELETED = 442,
            UNIX_SERVER_ENTRY_INVALID = 443,
            UNIX_FLASH_DISK_NOT_MOUNTED = 444,
            DRIS_FUNCTION_NOT_SUPPORTED_BY_DONGLE = 445,
            NO_RW_ALGORITHM_ON_DONGLE = 446,
            MORE_THAN_ONE_NETWORK_USER_FROM_SAME_PROGRAM = 447,
            DD_PROT_CHECK_NOT_CALLED = 448,
            LICENCE_NOT_FOUND_ON_DONGLE = 449,
            WINDOWS_STORE_APP_PROTECTED_BY_LOCAL_DONGLE = 504
        }

        /// <summary>
        /// Bits for DRIS.flags; the checks below set only USE_ALT_LICENCE_NAME, and each check
        /// overwrites the whole field on every call.
        /// </summary>
        [System.Flags]
        private enum Flags
        {
            NoFlag = 0,
            DEC_ONE_EXEC = 0x00000001,
            DEC_MANY_EXECS = 0x00000002,
            START_NET_USER = 0x00000004,
            STOP_NET_USER = 0x00000008,
            USE_FUNCTION_ARGUMENT = 0x00000010,         // Use the value of uFunctionArgument rather than the standard flags at stake 
            CHECK_LOCAL_FIRST = 0x00000020,
            CHECK_NETWORK_FIRST = 0x00000040,
            USE_ALT_LICENCE_NAME = 0x00000080,
            DONT_SET_MAXDAYS_EXPIRY = 0x00000100,
            MATCH_DONGLE_NUMBER = 0x00000200
        }

        /// <summary>
        /// Written into DRIS.function to choose the library operation: ProtCheck uses
        /// PROTECTION_CHECK and ProtCheckWithAlg uses EXECUTE_ALGORITHM.
        /// </summary>
        private enum FunctionParameter
        {
            PROTECTION_CHECK = 0x00000001,
            EXECUTE_ALGORITHM = 0x00000002,
            WRITE_DATA_AREA = 0x00000003,
            READ_DATA_AREA = 0x00000004,
            ENCRYPT_USER_DATA = 0x00000005,
            DECRYPT_USER_DATA = 0x00000006,
            FAST_PRESENCE_CHECK = 0x00000007
        }

        private readonly DinkeyDongleProWrapper _dinkeyDongleProWrapper;
        /// <summary>
        /// Created only when the product code is ProductCode_DynamII, over the same DLL path as the
        /// primary wrapper; when null, both checks skip the retry.
        /// </summary>
        private readonly DinkeyDongleProWrapper _dinkeyDongleProWrapperCalsariaSft;

        public const Int32 CalsariaSDSN = 11070;
        public const string LicenceName_DynamII = "DynamII";
        public const string LicenceName_Wynsert = "WYNSERT";
        public const string LicenceName_CalsariaSolid = "WYLERSPEC";
        public const string ProductCode_DynamII = "DYNAM_II";
        /// <summary>
        /// Both checks accept a dongle reporting this product code as well as the configured
        /// _productCode.
        /// </summary>
        public const string ProductCode_CalsariaMultiDongle = "WYLERSFT";

        /// <summary>
        /// One record reused by every query: each check overwrites its input fields and the library
        /// writes results back into it. Getters such as ProductKey and Features therefore read
        /// whatever the most recent real query left, even when the current call was served from the
        /// cache.
        /// </summary>
        private readonly DRIS _dris;
        // The serial dongle number
        private readonly Int32 _sdsn;
        private readonly string _productCode;
        private readonly string _licencename;
        private bool _checkLicenceName;

        /// <summary>
        /// An expiry field equal to -1 means no limit; CanExpire needs all three date fields to
        /// differ from it.
        /// </summary>
        const Int32 DrisNoLimit = -1;

        private Boolean _isEmulated;
        public override Boolean IsEmulated
        {
            get { return _isEmulated; }
        }

        public Boolean DongleDetected
        {
            // True for every result except NO_DONGLES_DETECTED, so a dongle with the wrong product
            // code or serial number still counts as detected.
            get { return ProtCheck() != ErrorCodes.NO_DONGLES_DETECTED; }
        }

        public override Boolean HasValidProductCode
        {
            get { return (ProtCheck() == ErrorCodes.NO_ERROR && _dris.prodcode.Length > 0); }
        }

        public override String ProductCode
        {
            // For the three listed codes a dash is returned; every other result, including other
            // failures, returns the prodcode last written into _dris.
            get
            {
                ErrorCodes protCheck = ProtCheck();
                if (protCheck == ErrorCodes.NO_DONGLES_DETECTED ||
                    protCheck == ErrorCodes.UNEXPECTED_RUNTIME_CODE ||
                    protCheck == ErrorCodes.CANNOT_FIND_LICENCE)
                    return "-";
                return _dris.prodcode;
            }
        }


        public override Boolean HasValidProductKey
        {
            get { return ProtCheck() == ErrorCodes.NO_ERROR; }
        }

        public override String ProductKey
        {
            // ProtCheck runs only to refresh _dris; its result is ignored, so the dongle number is
            // returned even after a failed check.
            get
            {
                ProtCheck();
                return _dris.dongle_number.ToString();
            }
        }

        public override Boolean CanExpire
        {
            // Returns true only when year, month and day are all set. For example, exp_year 2030
            // with exp_month -1 gives false.
            get
            {
                ErrorCodes protCheck = ProtCheck();
                if (protCheck == ErrorCodes.NO_DONGLES_DETECTED ||
                    protCheck == ErrorCodes.UNEXPECTED_RUNTIME_CODE ||
                    protCheck == ErrorCodes.CANNOT_FIND_LICENCE)
                    return false;
                return (_dris.exp_year != DrisNoLimit && _dris.exp_month != DrisNoLimit && _dris.exp_day != DrisNoLimit);
            }
        }

        public override DateTime ExpiryDate
        {
            // When CanExpire is false, including for the three no-licence codes, Never
            // (DateTime.MaxValue) is returned before any date is built.
            get
            {
                if (!CanExpire)
                    return Never;

                ErrorCodes protCheck = ProtCheck();
                if (protCheck == ErrorCodes.NO_DONGLES_DETECTED ||
                    protCheck == ErrorCodes.UNEXPECTED_RUNTIME_CODE ||
                    protCheck == ErrorCodes.CANNOT_FIND_LICENCE)
                    return new DateTime(0);

                if (_isEmulated)
                    return new DateTime(2099, 12, 24);

                // The DateTime constructor throws ArgumentOutOfRangeException if the three fields
                // do not form a valid date, for example month 13 or day 31 in a 30-day month.
                return new DateTime(_dris.exp_year, _dris.exp_month, _dris.exp_day);
            }
        }

        public override Boolean HasExpired
        {
            // Never is never earlier than now, so a licence without expiry does not count as
            // expired, while the DateTime(0) result always does.
            get { return (ExpiryDate < DateTime.Now); }
        }

        /// <summary>
        /// This dongle licence has no web access and no trial mode, so these getters return
        /// constants without querying the dongle.
        /// </summary>
        public override Boolean HasWebAccess
        {
            get { return false; }
        }

        public override DateTime NextWebAccess
        {
            get { return Never; }
        }

        public override Boolean IsTrial
        {
            get { return (false); }
        }

        public override string StatusMessage
        {
            // The switch on the checked code picks a resource message. In the default case the
            // enum value is passed to the format, where it is rendered as its member name, or as
            // the number for an unlisted code. The number is then appended, so DINKEY_SERVER_BUSY
            // yields the formatted text followed by " 441".
            get
            {
                string message;
                ErrorCodes errorCode = ProtCheck();
                switch (errorCode)
                {
                    case ErrorCodes.NO_ERROR:
                        message = Resources.Licence_Status_NoError;
                        break;

                    case ErrorCodes.NO_DONGLES_DETECTED:
                        message = string.Format(Resources.Licence_Dinkey_NoDongle, _applicationName);
                        break;

                    case ErrorCodes.WRONG_TYPE_OF_DONGLE:
                    case ErrorCodes.WRONG_DONGLE_MODEL:
                    case ErrorCodes.UNEXPECTED_RUNTIME_CODE:
                        message = string.Format(Resources.Licence_Dinkey_WrongDongle, _applicationName) + " " +
                                  (int)errorCode;
                        break;

                    default:
                        message = string.Format(Resources.Licence_Status_ErrorNumber, errorCode) + " " + (int)errorCode;
                        break;
                }

                return message;
            }
        }

        public override uint Features
        {
            get
            {
                // The check result is discarded; the bit mask comes from the last real query and
                // is what CheckLicenceFeatures tests.
                ProtCheck();
                return _dris.features;
            }
        }

        /// <summary>
        /// silent and forceUpdate are not read, so forceUpdate does not bypass the 200 ms cache.
        /// Emulation is handled here because ProtCheckWithAlg has no emulation test of its own.
        /// </summary>
        public override bool CheckLicence(bool silent, bool forceUpdate)
        {
            if (_isEmulated)
                return true;

            return ProtCheckWithAlg() == ErrorCodes.NO_ERROR;
        }

        public override Boolean CanCreateLicence
        {
            get { return false; }
        }

        /// <summary>
        /// Creating a licence does nothing here; it reports success while CanCreateLicence reports
        /// false.
        /// </summary>
        public override Boolean CreateLicence()
        {
            return true;
        }

        /// <summary>
        /// Shared by ProtCheck and ProtCheckWithAlg. A ProtCheck result cached within the last 200
        /// ms is returned by ProtCheckWithAlg without running the algorithm, and the reverse also
        /// holds.
        /// </summary>
        readonly ProtectionCheckSkipHelper _protCheckSkipHelper = new ProtectionCheckSkipHelper(TimeSpan.FromMilliseconds(200));
        readonly Random _random;

        /// <summary>
        /// Wrapper to asist speeding up the protection check by not checking the dongle too often.
        /// </summary>
        private class ProtectionCheckSkipHelper
        {
            /// <summary>
            /// Starting at MinValue means the first call is never skipped.
            /// </summary>
            private DateTime _lastProtectionCheckTime = DateTime.MinValue;
            readonly TimeSpan SkipProtectionCheckTimeout;
            private ErrorCodes _lastProtectionCheckErrorCode;

            public ProtectionCheckSkipHelper(TimeSpan skipTime)
            {
                SkipProtectionCheckTimeout = skipTime;
            }

            public bool Skip
            {
                // The comparison is strict. For example, with the last query at 10:00:00.000, a
                // call at 10:00:00.150 is skipped but one at 10:00:00.200 queries again.
                get { return DateTime.Now < _lastProtectionCheckTime + SkipProtectionCheckTimeout; }
            }

            public void ResetTimeout()
            {
                _lastProtectionCheckTime = DateTime.Now;
            }

            public ErrorCodes ErrorCode()
            {
                return _lastProtectionCheckErrorCode;
            }

            /// <summary>
            /// Stores the code and returns it, so callers can cache and return in one expression.
            /// </summary>
            public ErrorCodes ErrorCode(ErrorCodes newErrorCode)
            {
                _lastProtectionCheckErrorCode = newErrorCode;
                return _lastProtectionCheckErrorCode;
            }
        }

        /// <summary>
        /// Input fields are set in full before each query, so values left by an earlier
        /// EXECUTE_ALGORITHM call or by the library cannot change the request.
        /// </summary>
        private ErrorCodes ProtCheck()
        {
            if (_isEmulated)
                return _protCheckSkipHelper.ErrorCode(ErrorCodes.NO_ERROR);

            if(_protCheckSkipHelper.Skip)
                return _protCheckSkipHelper.ErrorCode();

            // size is taken from the marshaled layout of the record, not from a managed size.
            _dris.size = Marshal.SizeOf(_dris);
            _dris.function = (int)FunctionParameter.PROTECTION_CHECK;
            _dris.alt_licence_name = _licencename;
            _dris.flags = _checkLicenceName ? (int)Flags.USE_ALT_LICENCE_NAME : 0;
            // Cleared so that a number read afterwards was written by this query.
            _dris.dongle_number = 0;

            int ret = _dinkeyDongleProWrapper.ProtCheck(_dris, null);

            // The timeout restarts after every real query, whatever its result, so failures are
            // cached for 200 ms too.
            _protCheckSkipHelper.ResetTimeout();

            if (ret != (int)ErrorCodes.NO_ERROR)
            {
                // The retry writes into the same _dris, so after it the record holds the second
                // wrapper's results.
                if (_dinkeyDongleProWrapperCalsariaSft != null)
                    ret = _dinkeyDongleProWrapperCalsariaSft.ProtCheck(_dris, null);
            }

            if (ret != (int)ErrorCodes.NO_ERROR)
            {
                return _protCheckSkipHelper.ErrorCode((ErrorCodes)ret);
            }
            else
            {
                // The order is product code, then serial number, then ret_code. A serial mismatch
                // is reported here as GENERIC_ERROR, whereas ProtCheckWithAlg checks the serial
                // first and reports SDSN_INVALID.
                if (_dris.prodcode != _productCode && _dris.prodcode != ProductCode_CalsariaMultiDongle)
                    return _protCheckSkipHelper.ErrorCode(ErrorCodes.PRODUCT_CODE_INVALID);
                if (_dris.sdsn != _sdsn)
                    return _protCheckSkipHelper.ErrorCode(ErrorCodes.GENERIC_ERROR);
                if (_dris.ret_code != 0)
                    return _protCheckSkipHelper.ErrorCode(ErrorCodes.GENERIC_ERROR);
            }

            return _protCheckSkipHelper.ErrorCode(ErrorCodes.NO_ERROR);
        }

        private ErrorCodes ProtCheckWithAlg()
        {
            if (_protCheckSkipHelper.Skip)
                return _protCheckSkipHelper.ErrorCode();

            _dris.size = Marshal.SizeOf(_dris);
            _dris.function = (int)FunctionParameter.EXECUTE_ALGORITHM;
            _dris.alt_licence_name = _licencename;

            //Set DDSafe flags to ensure that the AddOn name is used and set algorithm variables
            //to non-zero random values
            _dris.flags = _checkLicenceName ? (int) Flags.USE_ALT_LICENCE_NAME : 0;
            _dris.alg_number = 1;
            // d and e are divisors in ProtectionAlgorithm, so a zero value would make the local
            // computation throw DivideByZeroException; Random.Next also never returns a negative
            // number.
            do { _dris.var_a = _random.Next(); } while (_dris.var_a == 0);
            do { _dris.var_b = _random.Next(); } while (_dris.var_b == 0);
            do { _dris.var_c = _random.Next(); } while (_dris.var_c == 0);
            do { _dris.var_d = _random.Next(); } while (_dris.var_d == 0);
            do { _dris.var_e = _random.Next(); } while (_dris.var_e == 0);
            do { _dris.var_f = _random.Next(); } while (_dris.var_f == 0);
            do { _dris.var_g = _random.Next(); } while (_dris.var_g == 0);
            do { _dris.var_h = _random.Next(); } while (_dris.var_h == 0);

            // The library fills alg_answer, and the values checked afterwards are those in _dris
            // after the call.
            int ret = _dinkeyDongleProWrapper.ProtCheck(_dris, null);

            _protCheckSkipHelper.ResetTimeout();

            if (ret != (int)ErrorCodes.NO_ERROR)
            {
                if(_dinkeyDongleProWrapperCalsariaSft != null)
                    ret = _dinkeyDongleProWrapperCalsariaSft.ProtCheck(_dris, null);
            }

            if (ret != (int)ErrorCodes.NO_ERROR)
            {
                return _protCheckSkipHelper.ErrorCode((ErrorCodes)ret);
            }
            else
            {
                if (_dris.sdsn != _sdsn)
                    return _protCheckSkipHelper.ErrorCode(ErrorCodes.SDSN_INVALID);
                if (_dris.prodcode != _productCode && _dris.prodcode != ProductCode_CalsariaMultiDongle)
                    return _protCheckSkipHelper.ErrorCode(ErrorCodes.PRODUCT_CODE_INVALID);
                if (_dris.ret_code != 0)
                    return _protCheckSkipHelper.ErrorCode(ErrorCodes.GENERIC_ERROR);
                // A mismatch between the local result and the dongle's answer is reported as
                // ALGORITHM_RESULT_INVALID, even when everything else matched.
                if (ProtectionAlgorithm(_dris.var_a, _dris.var_b, _dris.var_c, _dris.var_d, _dris.var_e, _dris.var_f, _dris.var_g, _dris.var_h) != _dris.alg_answer)
                    return _protCheckSkipHelper.ErrorCode(ErrorCodes.ALGORITHM_RESULT_INVALID);
            }

            return _protCheckSkipHelper.ErrorCode(ErrorCodes.NO_ERROR);
        }


        /// <summary>
        /// Uses Int32 arithmetic without checked, so a sum or product that overflows wraps around.
        /// Division truncates toward zero and % keeps the dividend's sign. For example, a=1, b=2,
        /// c=3, d=2, e=4, h=1 gives (3*3)=9, 9/2=4, 4%4=0, 0^1=1.
        /// </summary>
        private static Int32 ProtectionAlgorithm(Int32 a, Int32 b, Int32 c, Int32 d, Int32 e, Int32 f, Int32 g, Int32 h)
        {
            return (((a + b) * c) / d % e) ^ h;
        }

        public DinkeyDonglePro(string licenceDllPath, string applicationName, Int32 sdsn, string productCode, string licenceName)
            : base(licenceDllPath, applicationName)
        {
            // Each wrapper loads the DLL in its constructor and throws FileNotFoundException if
            // the file is missing. This happens before the debugger test, so the file must exist
            // even when the instance will be emulated.
            _dinkeyDongleProWrapper = new DinkeyDongleProWrapper(licenceDllPath);
            if (productCode == ProductCode_DynamII)
            {
                // Check both licences on machines with both dongles.
                _dinkeyDongleProWrapperCalsariaSft = new DinkeyDongleProWrapper(licenceDllPath);
            }
            _dris = new DRIS();
            _sdsn = sdsn;
            _productCode = productCode;
            _licencename = licenceName;
            _random = new Random();
            _checkLicenceName = true;

            // With a debugger attached, ProtCheck and CheckLicence report success without querying
            // the dongle, and ExpiryDate uses a fixed date.
            if (System.Diagnostics.Debugger.IsAttached)
            {
                _isEmulated = true;
                Serilog.Log.Warning("Debugger is attached. Disable (emulate) dinkey dongle dll access to avoid dongle exception. (it's not possible to debug with dinkey dongle dll)");
            }
        }

        public class DinkeyDongleProWrapper : NativeDllWrapper
        {
            public const string DLL_NAME_64_BIT = "dpwin64.dll";
            public DDProtCheck ProtCheck;
            public DDGetNetUserList GetNetUserList;

            /// <summary>
            /// The argument is a directory; the fixed 64-bit file name is appended to it.
            /// </summary>
            public DinkeyDongleProWrapper(string pathToDllDirectory) : base(Path.Combine(pathToDllDirectory, DLL_NAME_64_BIT))
            {
            }

            /// <summary>
            /// Called from the base constructor, before this class's constructor body runs. If an
            /// export is missing, GetProcAddress yields zero and delegate creation throws;
            /// NativeDllWrapper then frees the library and rethrows.
            /// </summary>
            public override void LoadMethods(IntPtr dllPointer)
            {
                ProtCheck = (DDProtCheck)GetDelegate(dllPointer, "DDProtCheck", typeof(DDProtCheck));
                GetNetUserList = (DDGetNetUserList)GetDelegate(dllPointer, "DDGetNetUserList", typeof(DDGetNetUserList));
            }

            public override void FreeMethods()
            {
                ProtCheck = null;
                GetNetUserList = null;
            }


            /// <summary>
            /// The record is passed by pointer and marshaled both in and out, so results are copied
            /// back into the same DRIS object. Both checks pass null for data.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate Int32 DDProtCheck([In, Out, MarshalAs(UnmanagedType.LPStruct)] DRIS dris, Byte[] data);


            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate Int32 DDGetNetUserList(
                string licence_name,
                out Int32 num_net_users,
                Byte[] nu_info_bytes,
                Int32 num_info_structs,
                out Int32 extended_error);
        }

        /// <summary>
        /// Sequential layout with Pack = 1 makes field order and sizes set the byte layout seen by
        /// the library, so fields must not be reordered or retyped.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class DRIS
        {
            public byte header1;    // Byte 0
            public byte header2;
            public byte header3;
            public byte header4;    // Byte 3
            public Int32 size;
            public Int32 seed1;
            public Int32 seed2;
            public Int32 function;
            public Int32 flags;
            public UInt32 execs_decrement;
            public Int32 data_crypt_key_num;
            public Int32 rw_offset;
            public Int32 rw_length;
            /// <summary>
            /// IntPtr is 8 bytes in a 64-bit process, which shifts the offset of every later field.
            /// </summary>
            public IntPtr DoNotUse;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            private Byte[] _alt_licence_name;
            /// <summary>
            /// Each character is truncated to its low byte and a zero terminator follows. A name
            /// therefore needs at most 255 characters to fit the 256-byte array. A null value
            /// becomes an empty name, leaving only the terminator.
            /// </summary>
            public string alt_licence_name
            {
                set
                {
                    int i;
                    StringBuilder builder = new StringBuilder(value, 256);
                    for (i = 0; i < builder.Length; i++)
                    {
                        _alt_licence_name[i] = (byte)builder[i];
                    }
                    _alt_licence_name[i] = 0;  // null-terminate
                }
            }
            public Int32 var_a;
            public Int32 var_b;
            public Int32 var_c;
            public Int32 var_d;
            public Int32 var_e;
            public Int32 var_f;
            public Int32 var_g;
            public Int32 var_h;
            public Int32 alg_number;
            public Int32 ret_code;  // Return code.
            public Int32 ext_err;   // Extended Error
            public Int32 type;  // Type of dongle.
            public Int32 model; // Dongle model.
            public Int32 sdsn;  // Serial dongle number

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
            private Byte[] _prodcode;
            /// <summary>
            /// Reads bytes up to the first zero; if all 12 are nonzero, all 12 become characters.
            /// Each byte maps to the char with the same code.
            /// </summary>
            public string prodcode
            {
                get
                {
                    StringBuilder sb = new StringBuilder(12);

                    sb.Clear();
                    foreach (byte value in _prodcode)
                    {
                        if (0 == value)
                            return sb.ToString();
                        sb.Append((char)(value));
                    }

                    return sb.ToString();
                }
            }
            public UInt32 dongle_number;
            public Int32 update_number;
            public UInt32 data_area_size;

            public Int32 max_alg_num;

            public Int32 execs; // Remain executions counter
            public Int32 exp_day;
            public Int32 exp_month;
            public Int32 exp_year;

            public UInt32 features;
            public Int32 net_users;
            public Int32 alg_answer;
            public UInt32 fd_capacity;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
            private Byte[] _fd_drive;
            /// <summary>
            /// Decoded like prodcode, over 128 bytes.
            /// </summary>
            public string fd_drive
            {
                get
                {
                    StringBuilder sb = new StringBuilder(128);

                    sb.Clear();
                    foreach (byte value in _fd_drive)
                    {
                        if (0 == value)
                            return sb.ToString();
                        sb.Append((char)(value));
                    }

                    return sb.ToString();
                }
            }
            public Int32 swkey_type;
            public Int32 swkey_exp_day;
            public Int32 swkey_exp_month;
            public Int32 swkey_exp_year;

            /// <summary>
            /// Writes little-endian: for example, 0x12345678 at offset 0 gives bytes 78, 56, 34,
            /// 12.
            /// </summary>
            public void Set4Bytes(byte[] data, int offset, int value)
            {
                data[offset] = (byte)(value & 0xFF);
                data[offset + 1] = (byte)((value >> 8) & 0xFF);
                data[offset + 2] = (byte)((value >> 16) & 0xFF);
                data[offset + 3] = (byte)((value >> 24) & 0xFF);
            }

            /// <summary>
            /// The array is pinned so the garbage collector cannot move it during the copy; it must
            /// hold at least Marshal.SizeOf(dris) bytes.
            /// </summary>
            public void DrisToByteArray(DRIS dris, Byte[] data)
            {
                GCHandle pinnedDataArray = GCHandle.Alloc(data, GCHandleType.Pinned);
                Marshal.StructureToPtr(dris, pinnedDataArray.AddrOfPinnedObject(), false);
                pinnedDataArray.Free();
            }


            /// <summary>
            /// Overwrites every field of the existing instance, including the fixed-size byte
            /// arrays, from the pinned array.
            /// </summary>
            public void ByteArrayToDris(byte[] data, DRIS dris)
            {
                GCHandle pinnedDataArray = GCHandle.Alloc(data, GCHandleType.Pinned);
                Marshal.PtrToStructure(pinnedDataArray.AddrOfPinnedObject(), dris);
                pinnedDataArray.Free();
            }

            /// <summary>
            /// Filling every field from random bytes also allocates the ByValArray fields, which
            /// are null before this. The alt_licence_name setter indexes into its array, so it
            /// depends on this step. The header bytes are then set after the random fill.
            /// </summary>
            public DRIS()
            {
                Random random = new Random();

                var bytes = new byte[Marshal.SizeOf(this)];
                random.NextBytes(bytes);
                ByteArrayToDris(bytes, this);

                //Set the DinkeyPro DRIS header value.
                header1 = 0x44;
                header2 = 0x52;
                header3 = 0x49;
                header4 = 0x53;
            }
		    
            /// <summary>
            /// Shows a modal WPF warning box chosen by return code; ext_err appears only in the
            /// default message. The literal -1 case has the same value as ErrorCodes.GENERIC_ERROR.
            /// </summary>
            public void DisplayError(int ret_code, int ext_err)
            {
			    switch (ret_code)
			    {
				    case (int)ErrorCodes.NO_DONGLES_DETECTED:
                        MessageBox.Show("Error! No dongles detected!", "Sample", MessageBoxButton.OK, MessageBoxImage.Warning);
					    break;
				    case (int)ErrorCodes.WRONG_TYPE_OF_DONGLE:
                        MessageBox.Show("Error! A dongle was detected but it was a different type to the one specified in DinkeyAdd.", "Sample", MessageBoxButton.OK, MessageBoxImage.Warning);
					    break;
				    case (int)ErrorCodes.WRONG_DONGLE_MODEL:
                        MessageBox.Show("Error! A dongle was detected but it was a different model to those specified in DinkeyAdd.", "Sample", MessageBoxButton.OK, MessageBoxImage.Warning);
					    break;
				    case (int)ErrorCodes.DONGLE_NOT_PROGRAMMED:
                        MessageBox.Show("Error! The dongle detected has not been programmed by DinkeyAdd.", "Sample", MessageBoxButton.OK, MessageBoxImage.Warning);
					    break;
				    case (int)ErrorCodes.UNEXPECTED_RUNTIME_CODE:
                        MessageBox.Show("Error! A dongle was detected but it has a different Product Code to the one specified in DinkeyAdd.", "Sample", MessageBoxButton.OK, MessageBoxImage.Warning);
					    break;
				    case (int)ErrorCodes.CANNOT_FIND_LICENCE:
                        MessageBox.Show("Error! The dongle detected does not contain the licence associated with this program.", "Sample", MessageBoxButton.OK, MessageBoxImage.Warning);
					    break;
				    case (int)ErrorCodes.PROGRAM_NOT_PROTECTED_WITH_DINKEY_ADD:
                        MessageBox.Show("Error! This program has not been protected by DinkeyAdd. For guidance please read the DinkeyAdd chapter of the Dinkey manual.", "Sample", MessageBoxButton.OK, MessageBoxImage.Warning);
					    break;
				    case (int)ErrorCodes.DRIS_BAD_PARAMETER_OR_ENCRYPTION_NOT_SET:
                        MessageBox.Show("Error! One or more of the parameters set in the DRIS is incorrect.\nIt could also be caused if you are encrypting the DRIS in your code but did not specify DRIS encryption in DinkeyAdd - or vice versa.", "Sample", MessageBoxButton.OK, MessageBoxImage.Warning);
					    break;
				    case (int)ErrorCodes.TOO_MANY_NETWORK_USERS:
                        MessageBox.Show("Error! The number of network users has been exceeded.", "Sample", MessageBoxButton.OK, MessageBoxImage.Warning);
					    break;
				    case (int)ErrorCodes.DINKEY_SERVER_NOT_DETECTED:
                        MessageBox.Show("Error! DinkeyServer has not been detected on the network.", "Sample", MessageBoxButton.OK, MessageBoxImage.Warning);
					    break;
					case 922:
						MessageBox.Show("Error! The Software Key has expired.", "Sample", MessageBoxButton.OK, MessageBoxImage.Warning);
						break;
				    case (-1):
                        MessageBox.Show("Error! Cannot call protection check because DLL is not loaded.", "Sample", MessageBoxButton.OK, MessageBoxImage.Warning);
					    break;
				    default:
                        MessageBox.Show("An error occurred checking the dongle. Error: " + String.Format("{0:D}", ret_code) + "\nExtended Error: " + String.Format("{0:D}", ext_err), "Sample", MessageBoxButton.OK, MessageBoxImage.Warning);
					    break;
			    }
            }
        }
    }
}
