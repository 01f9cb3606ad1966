/*
 * Manages a program's license on this machine: it gets a hardware identifier from a native library
 * loaded at run time, checks a GUID-shaped serial locally, and posts form data to a licensing
 * server to validate, activate or deactivate. getHW_ID caches the cleaned identifier in a static
 * field, so later requests reuse the first successful result. Activate rejects null or empty
 * fields, normalizes the serial with TrimGUID, checks it with IsSerialValid, turns the country
 * name into a number with getCountryCode, then posts the form and pulls the license text out of
 * the reply. Deactivate builds an MD5 checksum from the serial and hardware GUIDs before posting.
 * Server outcomes are recognized by case-insensitive substring search of the response, and
 * failures inside the request blocks come back as enum results instead of exceptions.
 */
using System;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Net;
using System.Security.Cryptography;

namespace LicHelper
{
    /// <summary>
    /// Only static members; the cached hardware identifier and the loaded delegate are shared by
    /// every caller in the process.
    /// </summary>
    public class MLicHelper
    {
        /// <summary>
        /// Returns a module handle, or IntPtr.Zero when the library cannot be found or loaded.
        /// </summary>
        [DllImport("Kernel32.dll")]
        private static extern IntPtr LoadLibrary(string path);

        /// <summary>
        /// Returns the address of the named export, or IntPtr.Zero when the module handle is zero
        /// or the export is missing.
        /// </summary>
        [DllImport("Kernel32.dll")]
        private static extern IntPtr GetProcAddress(IntPtr hModule, String procName);

        /// <summary>
        /// Loads the library, resolves the export and wraps the raw address in a delegate of type
        /// T; the caller must cast the result to T. If either native step fails, the address is
        /// zero and GetDelegateForFunctionPointer throws, so callers need a try block, as getHW_ID
        /// has.
        /// </summary>
        public static Delegate LoadFunction<T>(string dllPath, string functionName)
        {
            var hModule = LoadLibrary(dllPath);
            var functionAddress = GetProcAddress(hModule, functionName);
            return Marshal.GetDelegateForFunctionPointer(functionAddress, typeof(T));
        }



        /// <summary>
        /// The native export must match this shape: an input string, plus an output BSTR that is
        /// marshaled into a managed string. No calling convention is set on the delegate, so the
        /// platform default is used.
        /// </summary>
        delegate void DllAcquireDelegate([In] string prefix, [MarshalAs(UnmanagedType.BStr)]out string hw_id);
        private static DllAcquireDelegate DllAcquire;

        /// <summary>
        /// Cache for the cleaned hardware identifier. Null or empty means it has not been obtained,
        /// so a failed attempt is retried on the next call.
        /// </summary>
        private static string strHW_ID;

        public static string getHW_ID()
        {
            // Once a non-empty value is cached, the native library is not loaded or called again.
            if (strHW_ID != null && strHW_ID != string.Empty) { return strHW_ID; }

            try
            {
                string executingDir = Environment.CurrentDirectory;
                // The native library is looked up in the folder of this assembly, not the
                // process's current directory.
                string asemblyDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                DllAcquire = (DllAcquireDelegate)LoadFunction<DllAcquireDelegate>(asemblyDir + "\\MLProxy.dll", "DllAcquire");
                // The native call fills the cache field through the out parameter. If it returns
                // null, TrimGUID throws, the catch swallows it and the field stays null.
                DllAcquire("_hwarware_id_xxx_", out strHW_ID);
                strHW_ID = TrimGUID(strHW_ID);
            }
            catch (Exception)
            {

            }

            // Can be null when loading or calling the native library failed. Deactivate then fails
            // to parse it and returns FailedWrongArgs, and the other requests send an empty hw_id
            // field.
            return strHW_ID;
        }

        /// <summary>
        /// Strips outer whitespace, hyphens, inner spaces and braces, with no check of length or
        /// hex digits. Example: " {12345678-9abc-def0-1234-56789abcdef0} " becomes
        /// "123456789abcdef0123456789abcdef0", which new Guid still accepts as 32 plain hex digits.
        /// A null argument throws at Trim.
        /// </summary>
        private static string TrimGUID(string guid)
        {
            string val = guid; val = val.Trim(); val = val.Replace("-", ""); val=val.Replace(" ", "") ; val=val.Replace("{", "");val=val.Replace("}", "");
            return val;
        }


        public enum eValidateResult
        {
            SerialValidHWIDAbsent,
            SerialValidHWIDMatch,
            SerialValidHWIDNotMatch,
            SerialInvalid
        }
        /// <summary>
        /// Sends the serial as given, without TrimGUID, together with the cached hardware
        /// identifier.
        /// </summary>
        public static eValidateResult Validade(string strSerial) 
        {
            // Parsing happens before the try, so a null or malformed serial throws
            // ArgumentNullException or FormatException out to the caller.
            Guid serialGUID = new Guid(strSerial);

            
            // res starts as SerialValidHWIDMatch and is not changed later, so both the success
            // path and the exception path return this value.
            eValidateResult res = eValidateResult.SerialValidHWIDMatch;

            try
            {
               

                System.Collections.Specialized.NameValueCollection reqparm = new System.Collections.Specialized.NameValueCollection();
                reqparm["serial"] = strSerial;
                reqparm["hw_id"] = getHW_ID();

                // The using block disposes the WebClient even when UploadValues throws.
                using (System.Net.WebClient wc = new System.Net.WebClient())
                {
                    // UploadValues posts the collection as application/x-www-form-urlencoded and
                    // throws WebException on connection failure or a non-success HTTP status; the
                    // catch below handles it.
                    byte[] responsebytes = wc.UploadValues("http://licensing.example/dt/licenses/validate",  "POST", reqparm);
                    string responsebody = Encoding.ASCII.GetString(responsebytes);                    
                }

                return res;

            }

            catch (Exception ex)
            {
                return res;
            }
        }



        /// <summary>
        /// Local check of the serial with no network call. The GUID's first 8 bytes, XORed with a
        /// mask, are formatted into a string; that string's MD5 digest is folded to 8 bytes, and
        /// the result must equal the GUID's last 8 bytes. Activate expects the serial already
        /// passed through TrimGUID, though new Guid also accepts hyphenated forms.
        /// </summary>
        static bool IsSerialValid(string strSerial, ulong nSerialId)
        {

            ulong const_mask_1=0x7DC9E171B3CD0ADC;
            ulong const_mask_2=0xB979D5471F10E1B1;
            ulong const_mask_3=0x7EC43ED91C653C71;
            ulong const_mask_4=0x7DABC0BA1B7F11B9;
            ulong const_mask_5=0x4AE5BC751E6F18FF;

                        
            try
            {
                
                // A serial that is not a valid GUID throws here, and the catch at the end turns
                // that into false.
                Guid serialGUID = new Guid(strSerial);

                // ToByteArray does not follow text order: the first three groups are stored
                // little-endian. Example: "00112233-4455-6677-8899-aabbccddeeff" gives bytes 33 22
                // 11 00 55 44 77 66 88 99 aa bb cc dd ee ff. On a little-endian machine the two
                // reads below then give 0x6677445500112233 and 0xFFEEDDCCBBAA9988.
                byte[] buffer1 = serialGUID.ToByteArray();
                ulong serial_quad_high = BitConverter.ToUInt64(buffer1, 0);
                ulong crypted_quad_high = BitConverter.ToUInt64(buffer1, 8);




                //decrypt serial_quad_high
                serial_quad_high = (serial_quad_high ^ const_mask_2);


                




                //создаём строку для генерации одного из кеков
                string gen_string = string.Format("ml_serial_{0:X8}", serial_quad_high);
                
                //вычисляем кек по алгоритму md5
                MD5 md5Hasher = MD5.Create();
                // The formatted string holds only ASCII letters, digits and underscores, so ASCII
                // encoding loses nothing. X8 pads to at least 8 uppercase hex digits but can print
                // up to 16: 0x1F gives "ml_serial_0000001F", while 0x123456789 gives
                // "ml_serial_123456789".
                byte[] str_bytes = Encoding.ASCII.GetBytes(gen_string);


                byte[] gen_md5 = md5Hasher.ComputeHash(str_bytes);




                // Splits the 16-byte digest into two 8-byte halves with the same byte order used
                // for the GUID halves, so the comparison below matches byte for byte.
                ulong computed_md5_high = BitConverter.ToUInt64(gen_md5, 0);
                ulong computed_md5_lw = BitConverter.ToUInt64(gen_md5, 8);


                //вычисляем второе значение кека(хеш) по  командам, эквивалентным алгоритму декодирования в процедуре вычисления серийного номера
                ulong calced_md5 = computed_md5_high ^ computed_md5_lw;

                //сравниваем ведывающий с первоначальным
                if (crypted_quad_high != calced_md5) return false;


           
                //если совпадают - сообщаем о валидности серийного номера
                
                return true;
            }

            catch (Exception ex)
            {
               // Any parse or hashing exception makes the serial count as invalid instead of
               // propagating.
               return false;
            }
        }   


        public enum eActivateResult
        {
            OkActivated,
            OkReactivated,
            FailedWrongSerial,
            FailedDeactivationPending,
            FailedWrongArgs,
            FailedNetworkError
        }
        /// <summary>
        /// strSubscribe is a bool despite its prefix. strLic receives the license text cut from the
        /// server reply, and stays empty on every early return.
        /// </summary>
        public static eActivateResult Activate(string strSerial, string strName, string strEmail, string strCompany, string strCountry, string strCity, bool strSubscribe, out string strLic)
        {
            // An out parameter must be assigned on every path, including the early returns below.
            strLic = "";

            // Null and empty are checked separately. A whitespace-only field passes both checks
            // and is sent as is.
            if (strSerial == null || strName == null || strEmail == null || strCompany == null || strCountry == null || strCity == null)
            {
                return eActivateResult.FailedWrongArgs;
            }

            if (strSerial == "" || strName == "" || strEmail == "" || strCompany == "" || strCountry == "" || strCity == "")
            {
                
                return eActivateResult.FailedWrongArgs;
            }

            // The trimmed serial is used both for the local check and as the value sent to the
            // server.
            strSerial = TrimGUID(strSerial);

            //проверить серийный номер на соответствие алгоритму хеширования
            if (!IsSerialValid(strSerial, 0))
            {
                // An invalid serial is rejected before any network call.
                return eActivateResult.FailedWrongSerial;
            }

            Guid serialGUID = new Guid(strSerial);



            // A name missing from getCountryCode's list is sent as country code 0.
            int countryCode = getCountryCode(strCountry);

            try
            {

                
                
                
                System.Collections.Specialized.NameValueCollection reqparm = new System.Collections.Specialized.NameValueCollection();
                reqparm["serial"] = strSerial;
                reqparm["name"] = strName;
                reqparm["hw_id"] = getHW_ID();
                reqparm["email"] = strEmail;
                reqparm["country"] = countryCode.ToString();
                reqparm["city"] = strCity;
                reqparm["company"] = strCompany;
                // The bool is sent as the lowercase text "true" or "false".
                reqparm["subscribe"] = strSubscribe ? "true" : "false";








                using (System.Net.WebClient wc = new System.Net.WebClient())
                {

                    byte[] responsebytes = wc.UploadValues("http://licensing.example/dt/licenses/activate",  "POST", reqparm);
                    string responsebody = Encoding.ASCII.GetString(responsebytes);

                    // Takes the text between the last '"license": "' marker (12 characters long)
                    // and the last '"}'. Example: for '{"status": "OkActivated", "license":
                    // "ABC"}', iStart points at A, iOffset is 2, and strLic becomes "ABC". This
                    // runs before the status checks, so a reply whose markers are missing or out
                    // of order can make Substring throw, and that is reported as
                    // FailedNetworkError.
                    int iStart = responsebody.LastIndexOf("\"license\": \"") + 12;
                    int iOffset = responsebody.Length - responsebody.LastIndexOf("\"}");
                    strLic = responsebody.Substring(iStart, responsebody.Length - iStart - iOffset);


                    // ToLower makes the match case-insensitive, and the first keyword found
                    // decides the result. Each check lowercases the body again.
                    if (responsebody.ToLower().Contains("okactivated")) return eActivateResult.OkActivated;
                    if (responsebody.ToLower().Contains("okreactivated")) return eActivateResult.OkReactivated;
                    if (responsebody.ToLower().Contains("failedwrongserial")) return eActivateResult.FailedWrongSerial;
                    if (responsebody.ToLower().Contains("faileddeactivationpending")) return eActivateResult.FailedDeactivationPending;
                }
                // A reply containing none of the keywords still yields OkActivated.
                return eActivateResult.OkActivated;
            }

            catch (Exception ex)
            {
                // Any exception from the request or from cutting out the license ends up here, so
                // a malformed reply is also reported as FailedNetworkError.
                return eActivateResult.FailedNetworkError;
            }
        }

        public enum eDeActivateResult
        {
            OkDeactivated,
            FailedWrongHwID,            
            FailedWrongSerial,
            FailedNotActivated,
            FailedWrongArgs,
            FailedNetworkError,
            FailedWrongChecksum
        }
        /// <summary>
        /// Unlike Activate, this runs no local IsSerialValid check. It only needs the serial and
        /// the hardware identifier to parse as GUIDs.
        /// </summary>
        public static eDeActivateResult Deactivate(string strSerial)
        {

            if (strSerial == null || strSerial == "")
            {
                return eDeActivateResult.FailedWrongArgs;
            }



            strSerial = TrimGUID(strSerial);

            // Placeholder values that the try block replaces; if parsing fails, the method returns
            // before they are used.
            Guid serialGUID = new Guid();
            Guid hardwareGUID = new Guid();
            try
            {
                serialGUID = new Guid(strSerial);
                // A null hardware identifier, for example when the native library could not be
                // loaded, throws here and is reported as FailedWrongArgs, not as a network error.
                hardwareGUID = new Guid(getHW_ID());
            }
            catch (Exception ex)
            {
               

                return eDeActivateResult.FailedWrongArgs;
            }


            // Both GUIDs are 16 bytes in ToByteArray order, so the loop below pairs byte i of one
            // with byte i of the other.
            byte[] serial_buffer = serialGUID.ToByteArray();
            string serial_buffer_str = BitConverter.ToString(serial_buffer);
            byte[] hw_buffer = hardwareGUID.ToByteArray();

            // Holds the byte-wise XOR of the serial and hardware GUIDs. Example: serial byte 0x3C
            // with hardware byte 0x0F gives 0x33.
            byte[] chksm_buffer = new byte[serial_buffer.Length];

            for (int i = 0; i < serial_buffer.Length; i++)
            {
                chksm_buffer[i] = (byte)(serial_buffer[i] ^ hw_buffer[i]);
            }

            // BitConverter.ToString writes uppercase hex pairs joined by hyphens, such as
            // "33-A0-...". After the hyphens are removed there are 32 hex digits, and the prefix
            // is added directly with no separator.
            string chksm_buffer_str = BitConverter.ToString(chksm_buffer);


            chksm_buffer_str = chksm_buffer_str.Replace("-", "");


            chksm_buffer_str = string.Format("ml_checksum{0}", chksm_buffer_str);


            //вычисляем кек по алгоритму md5
            MD5 md5Hasher = MD5.Create();
            byte[] str_bytes = Encoding.ASCII.GetBytes(chksm_buffer_str);

            // The digest is turned into 32 uppercase hex digits the same way. This string is the
            // checksum field the server compares against.
            byte[] gen_md5 = md5Hasher.ComputeHash(str_bytes);
            string gen_md5_str = BitConverter.ToString(gen_md5);

            gen_md5_str = gen_md5_str.Replace("-", "");


            try
            {




                System.Collections.Specialized.NameValueCollection reqparm = new System.Collections.Specialized.NameValueCollection();
                reqparm["serial"] = strSerial;
                // Sent in the cleaned form produced by TrimGUID, which is also the string parsed
                // into hardwareGUID above.
                reqparm["hw_id"] = getHW_ID();
                reqparm["checksum"] = gen_md5_str;





                using (System.Net.WebClient wc = new System.Net.WebClient())
                {

                    byte[] responsebytes = wc.UploadValues("http://licensing.example/dt/licenses/deactivate",  "POST", reqparm);
                    string responsebody = Encoding.ASCII.GetString(responsebytes);

                    // Case-insensitive keyword search, and the first match decides the result.
                    if (responsebody.ToLower().Contains("okdeactivated")) return eDeActivateResult.OkDeactivated;
                    if (responsebody.ToLower().Contains("failedwronghwid")) return eDeActivateResult.FailedWrongHwID;
                    if (responsebody.ToLower().Contains("failedwrongserial")) return eDeActivateResult.FailedWrongSerial;
                    if (responsebody.ToLower().Contains("failednotactivated")) return eDeActivateResult.FailedNotActivated;
                    if (responsebody.ToLower().Contains("failedwrongchecksum")) return eDeActivateResult.FailedWrongChecksum;
                }

                // A reply containing none of the keywords is treated as OkDeactivated.
                return eDeActivateResult.OkDeactivated;
            }

            catch (Exception ex)
            {


                // Only exceptions raised inside this second try block reach here, which in
                // practice means request failures.
                return eDeActivateResult.FailedNetworkError;
            }
        }





        /// <summary>
        /// Exact, case-sensitive match against a fixed list of English names. The numbers are not
        /// all consecutive: no name maps to 59, and Iran maps to 1243, so a code cannot be worked
        /// out from a name's position in the list.
        /// </summary>
        static int getCountryCode(string cpuntry)
        {
            if (cpuntry == "Afghanistan") return 1;

            if (cpuntry == "Aland Islands") return 2;

            if (cpuntry == "Albania") return 3;

            if (cpuntry == "Algeria") return 4;

            if (cpuntry == "American Samoa") return 5;

            if (cpuntry == "Andorra") return 6;

            if (cpuntry == "Angola") return 7;

            if (cpuntry == "Anguilla") return 8;

            if (cpuntry == "Antarctica") return 9;

            if (cpuntry == "Antigua and Barbuda") return 10;

            if (cpuntry == "Argentina") return 11;

            if (cpuntry == "Armenia") return 12;

            if (cpuntry == "Aruba") return 13;

            if (cpuntry == "Australia") return 14;

            if (cpuntry == "Austria") return 15;

            if (cpuntry == "Azerbaijan") return 16;

            if (cpuntry == "Bahamas") return 17;

            if (cpuntry == "Bahrain") return 18;

            if (cpuntry == "Bangladesh") return 19;

            if (cpuntry == "Barbados") return 20;

            if (cpuntry == "Belarus") return 21;

            if (cpuntry == "Belgium") return 22;

            if (cpuntry == "Belize") return 23;

            if (cpuntry == "Benin") return 24;

            if (cpuntry == "Bermuda") return 25;

            if (cpuntry == "Bhutan") return 26;

            if (cpuntry == "Bolivia") return 27;

            if (cpuntry == "Bosnia and Herzegovina") return 28;

            if (cpuntry == "Botswana") return 29;

            if (cpuntry == "Bouvet Island") return 30;

            if (cpuntry == "Brazil") return 31;

            if (cpuntry == "British Indian Ocean Territory") return 32;

            if (cpuntry == "Brunei Darussalam") return 33;

            if (cpuntry == "Bulgaria") return 34;

            if (cpuntry == "Burkina Faso") return 35;

            if (cpuntry == "Burundi") return 36;

            if (cpuntry == "Cambodia") return 37;

            if (cpuntry == "Cameroon") return 38;

            if (cpuntry == "Canada") return 39;

            if (cpuntry == "Canary Islands") return 40;

            if (cpuntry == "Cape Verde") return 41;

            if (cpuntry == "Cayman Islands") return 42;

            if (cpuntry == "Central African Republic") return 43;

            if (cpuntry == "Ceuta") return 44;

            if (cpuntry == "Chad") return 45;

            if (cpuntry == "Chile") return 46;

            if (cpuntry == "China") return 47;

            if (cpuntry == "Christmas Island") return 48;

            if (cpuntry == "Cocos (Keeling) Islands") return 49;

            if (cpuntry == "Colombia") return 50;

            if (cpuntry == "Comoros") return 51;

            if (cpuntry == "Congo, Dem. Republic") return 52;

            if (cpuntry == "Congo, Republic") return 53;

            if (cpuntry == "Cook Islands") return 54;

            if (cpuntry == "Costa Rica") return 55;

            if (cpuntry == "Cote d'Ivoire") return 56;

            if (cpuntry == "Croatia") return 57;

            if (cpuntry == "Cyprus") return 58;

            if (cpuntry == "Czech Republic") return 60;

            if (cpuntry == "Denmark") return 61;

            if (cpuntry == "Djibouti") return 62;

            if (cpuntry == "Dominica") return 63;

            if (cpuntry == "Dominican Republic") return 64;

            if (cpuntry == "East-Timor") return 65;

            if (cpuntry == "Ecuador") return 66;

            if (cpuntry == "Egypt") return 67;

            if (cpuntry == "El Salvador") return 68;

            if (cpuntry == "Equatorial Guinea") return 69;

            if (cpuntry == "Eritrea") return 70;

            if (cpuntry == "Estonia") return 71;

            if (cpuntry == "Ethiopia") return 72;

            if (cpuntry == "Falkland Islands") return 73;

            if (cpuntry == "Faroe Islands") return 74;

            if (cpuntry == "Fiji") return 75;

            if (cpuntry == "Finland") return 76;

            if (cpuntry == "France") return 77;

            if (cpuntry == "French Guiana") return 78;

            if (cpuntry == "French Polynesia") return 79;

            if (cpuntry == "French Southern Territories") return 80;

            if (cpuntry == "Gabon") return 81;

            if (cpuntry == "Gambia") return 82;

            if (cpuntry == "Georgia") return 83;

            if (cpuntry == "Germany") return 84;

            if (cpuntry == "Ghana") return 85;

            if (cpuntry == "Gibraltar") return 86;

            if (cpuntry == "Greece") return 87;

            if (cpuntry == "Greenland") return 88;

            if (cpuntry == "Grenada") return 89;

            if (cpuntry == "Guadeloupe") return 90;

            if (cpuntry == "Guam") return 91;

            if (cpuntry == "Guatemala") return 92;

            if (cpuntry == "Guernsey") return 93;

            if (cpuntry == "Guinea") return 94;

            if (cpuntry == "Guinea-Bissau") return 95;

            if (cpuntry == "Guyana") return 96;

            if (cpuntry == "Haiti") return 97;

            if (cpuntry == "Heard Island and McDonald Islands") return 98;

            if (cpuntry == "Honduras") return 99;

            if (cpuntry == "Hong Kong") return 100;

            if (cpuntry == "Hungary") return 101;

            if (cpuntry == "Iceland") return 102;

            if (cpuntry == "India") return 103;

            if (cpuntry == "Indonesia") return 104;

            if (cpuntry == "Iran") return 1243;

            if (cpuntry == "Iraq") return 105;

            if (cpuntry == "Ireland") return 106;

            if (cpuntry == "Isle Of Man") return 107;

            if (cpuntry == "Israel") return 108;

            if (cpuntry == "Italy") return 109;

            if (cpuntry == "Jamaica") return 110;

            if (cpuntry == "Japan") return 111;

            if (cpuntry == "Jersey") return 112;

            if (cpuntry == "Jordan") return 113;

            if (cpuntry == "Kazakhstan") return 114;

            if (cpuntry == "Kenya") return 115;

            if (cpuntry == "Kiribati") return 116;

            if (cpuntry == "Korea, South") return 117;

            if (cpuntry == "Kuwait") return 118;

            if (cpuntry == "Kyrgyzstan") return 119;

            if (cpuntry == "Laos") return 120;

            if (cpuntry == "Latvia") return 121;

            if (cpuntry == "Lebanon") return 122;

            if (cpuntry == "Lesotho") return 123;

            if (cpuntry == "Liberia") return 124;

            if (cpuntry == "Liechtenstein") return 125;

            if (cpuntry == "Lithuania") return 126;

            if (cpuntry == "Luxembourg") return 127;

            if (cpuntry == "Macau") return 128;

            if (cpuntry == "Macedonia (Former Yugoslav Republic)") return 129;

            if (cpuntry == "Madagascar") return 130;

            if (cpuntry == "Malawi") return 131;

            if (cpuntry == "Malaysia") return 132;

            if (cpuntry == "Maldives") return 133;

            if (cpuntry == "Mali") return 134;

            if (cpuntry == "Malta") return 135;

            if (cpuntry == "Marshall Islands") return 136;

            if (cpuntry == "Martinique") return 137;

            if (cpuntry == "Mauritania") return 138;

            if (cpuntry == "Mauritius") return 139;

            if (cpuntry == "Mayotte") return 140;

            if (cpuntry == "Melilla") return 141;

            if (cpuntry == "Mexico") return 142;

            if (cpuntry == "Micronesia") return 143;

            if (cpuntry == "Moldova") return 144;

            if (cpuntry == "Monaco") return 145;

            if (cpuntry == "Mongolia") return 146;

            if (cpuntry == "Montenegro") return 147;

            if (cpuntry == "Montserrat") return 148;

            if (cpuntry == "Morocco") return 149;

            if (cpuntry == "Mozambique") return 150;

            if (cpuntry == "Myanmar") return 151;

            if (cpuntry == "Namibia") return 152;

            if (cpuntry == "Nauru") return 153;

            if (cpuntry == "Nepal") return 154;

            if (cpuntry == "Netherlands") return 155;

            if (cpuntry == "Netherlands Antilles") return 156;

            if (cpuntry == "New Caledonia") return 157;

            if (cpuntry == "New Zealand") return 158;

            if (cpuntry == "Nicaragua") return 159;

            if (cpuntry == "Niger") return 160;

            if (cpuntry == "Nigeria") return 161;

            if (cpuntry == "Niue") return 162;

            if (cpuntry == "Norfolk Island") return 163;

            if (cpuntry == "Northern Mariana Islands") return 164;

            if (cpuntry == "Norway") return 165;

            if (cpuntry == "Oman") return 166;

            if (cpuntry == "Pakistan") return 167;

            if (cpuntry == "Palau") return 168;

            if (cpuntry == "Palestinian Territory") return 169;

            if (cpuntry == "Panama") return 170;

            if (cpuntry == "Papua New Guinea") return 171;

            if (cpuntry == "Paraguay") return 172;

            if (cpuntry == "Peru") return 173;

            if (cpuntry == "Philippines") return 174;

            if (cpuntry == "Pitcairn Islands") return 175;

            if (cpuntry == "Poland") return 176;

            if (cpuntry == "Portugal") return 177;

            if (cpuntry == "Puerto Rico") return 178;

            if (cpuntry == "Qatar") return 179;

            if (cpuntry == "Reunion") return 180;

            if (cpuntry == "Romania") return 181;

            if (cpuntry == "Russian Federation") return 182;

            if (cpuntry == "Rwanda") return 183;

            if (cpuntry == "Samoa") return 184;

            if (cpuntry == "San Marino") return 185;

            if (cpuntry == "Sao Tome and Principe") return 186;

            if (cpuntry == "Saudi Arabia") return 187;

            if (cpuntry == "Senegal") return 188;

            if (cpuntry == "Serbia") return 189;

            if (cpuntry == "Seychelles") return 190;

            if (cpuntry == "Sierra Leone") return 191;

            if (cpuntry == "Singapore") return 192;

            if (cpuntry == "Slovakia") return 193;

            if (cpuntry == "Slovenia") return 194;

            if (cpuntry == "Solomon Islands") return 195;

            if (cpuntry == "Somalia") return 196;

            if (cpuntry == "South Africa") return 197;

            if (cpuntry == "South Georgia and Sandwich Islands") return 198;

            if (cpuntry == "Spain") return 199;

            if (cpuntry == "Sri Lanka") return 200;

            if (cpuntry == "St. Helena") return 201;

            if (cpuntry == "St. Kitts and Nevis") return 202;

            if (cpuntry == "St. Lucia") return 203;

            if (cpuntry == "St. Pierre and Miquelon") return 204;

            if (cpuntry == "St. Vincent and the Grenadines") return 205;

            if (cpuntry == "Suriname") return 206;

            if (cpuntry == "Svalbard") return 207;

            if (cpuntry == "Swaziland") return 208;

            if (cpuntry == "Sweden") return 209;

            if (cpuntry == "Switzerland") return 210;

            if (cpuntry == "Taiwan") return 211;

            if (cpuntry == "Tajikistan") return 212;

            if (cpuntry == "Tanzania") return 213;

            if (cpuntry == "Thailand") return 214;

            if (cpuntry == "Togo") return 215;

            if (cpuntry == "Tokelau") return 216;

            if (cpuntry == "Tonga") return 217;

            if (cpuntry == "Trinidad and Tobago") return 218;

            if (cpuntry == "Tunisia") return 219;

            if (cpuntry == "Turkey") return 220;

            if (cpuntry == "Turkmenistan") return 221;

            if (cpuntry == "Turks and Caicos Islands") return 222;

            if (cpuntry == "Tuvalu") return 223;

            if (cpuntry == "Uganda") return 224;

            if (cpuntry == "Ukraine") return 225;

            if (cpuntry == "United Arab Emirates") return 226;

            if (cpuntry == "United Kingdom") return 227;

            if (cpuntry == "Uruguay") return 228;

            if (cpuntry == "USA") return 229;

            if (cpuntry == "US Minor Outlying Islands") return 230;

            if (cpuntry == "Uzbekistan") return 231;

            if (cpuntry == "Vanuatu") return 232;

            if (cpuntry == "Vatican City State") return 233;

            if (cpuntry == "Venezuela") return 234;

            if (cpuntry == "Viet Nam") return 235;

            if (cpuntry == "Virgin Islands (British)") return 236;

            if (cpuntry == "Virgin Islands (U.S.)") return 237;

            if (cpuntry == "Wallis and Futuna") return 238;

            if (cpuntry == "Western Sahara") return 239;

            if (cpuntry == "Yemen") return 240;

            if (cpuntry == "Zambia") return 241;

            if (cpuntry == "Zimbabwe") return 242;


            // A name not in the list, a name with different casing or spacing, or null all end
            // here and give 0.
            return 0;
        }
    }
}
