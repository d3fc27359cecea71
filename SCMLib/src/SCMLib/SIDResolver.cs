#region USINGS
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.ComponentModel;
#endregion
namespace SCMLib
{
    /// <summary>
    /// Класс контроллирует получение запрошенного SID (security identifier).
    ///  This class provides methods querying network resourses to get 
    ///  available information (stored in the internal Associations dictionary) about a SID
    ///  and it's corresponding name (e.g. a user's or a group's name)
    ///  when both SID and NAME are of interest in terms of information needed.
    /// </summary>
    public class SidResolver
    {

        //Values are defined in Windows SDK;
        public const int NO_ERROR = 0;

        public const int ERROR_INSUFFICIENT_BUFFER = 122; //(0x7A)

        /// <summary>
        /// список серверов для которых выполняется резолв. Значение null в списке означает локальный резолв. 
        /// Заполняется в конструкторе
        /// </summary>
        IEnumerable<string> computers;

        /// <summary>
        /// контроллирует экземпляр класса Exception (ошибка) ассоциированный при резолве с номером ошибки 
        /// возвращенным Windows; приложение проверяет значение этого свойства на наличие ошибок.Если ошибок нет 
        /// свойству присваивается значение null
        /// </summary>
        Exception lastError;

        /// <summary>
        /// сопоставляет коллекцию SIDs коллекции NAMEs.
        /// </summary>
        Dictionary<SecurityIdentifier, string> Associations = new Dictionary<SecurityIdentifier, string>();

        public SidResolver(IEnumerable<string> computers)
        {
            this.computers = computers;
        }

        public SidResolver()
        {
            computers = new string[1];
        }

        /// <summary>
        /// Определения, используемые при вызове IntPtrs на системные библиотеки (Windows SDK) - ex:system/advapi32.dll
        /// </summary>
        public enum SID_NAME_USE
        {
            SidTypeUser = 1,
            SidTypeGroup,
            SidTypeDomain,
            SidTypeAlias,
            SidTypeWellKnownGroup,
            SidTypeDeletedAccount,
            SidTypeInvalid,
            SidTypeUnknown,
            SidTypeComputer
        }	
       

        /// <summary>
        /// список серверов для которых выполняется резолв. Значение null в списке означает локальный резолв.
        /// </summary>
        public IEnumerable<string> Computers
        {
            get { return new List<string>(computers); }
        }

        /// <summary>
        /// resets the state of a SidResolver object to beginning phase
        /// </summary>
        public void Clear()
        {
            Associations.Clear();
            LastError = null;
            
        }

        /// <summary>
        /// Контроллирует экземпляр класса Exception (ошибка) ассоциированный при резолве с номером ошибки 
        /// возвращенным Windows; приложение проверяет значение этого свойства на наличие ошибок.
        /// </summary>
        public Exception LastError
        {
            get { return lastError; }
            set { lastError = value; }
        }

        /// <summary>
        /// при использовании этого метода в качестве параметра должен выступать объект типа string, а свойству LastError присваивается объект класса Exception
        /// </summary>
        public bool ResolveSid(string sid, out string name)
        {
            try
            {
                SecurityIdentifier recievedsecId = new SecurityIdentifier(sid);
				return ResolveSid(new SecurityIdentifier(sid), out name);
            }
            catch (Exception e)
            {
                LastError = e;
                name = null;
                return false;
            }
        }
        /// <summary>
        /// overloaded method
        /// </summary>
        public bool ResolveSid(byte[] binarySidForm, out string name)
        {
            int idx = 0;
            return ResolveSid(new SecurityIdentifier(binarySidForm, idx), out name);
        }
        /// <summary>
        /// overloaded method
        /// используется SecurityIdentifier (основа для безопасности системы использующей SIDs) 
        /// черезе обращение к SecurityIdentifier.BinaryLength включены проверочные условия - сколько байтов используется для созранния SIDs
        /// </summary>
        /// <param name="_sid">SecurityIdentifier;используется как основа для безопасности системы включающей SIDs</param>
        /// <param name="name">null - полям LastError and NAME присваиваются пустые значения</param>
        /// <returns>true если SID найден, иначе false</returns>
        public bool ResolveSid(SecurityIdentifier _sid, out string name)
        {
            name = null;
            bool success = false;
            int Win32Err = NO_ERROR;
            LastError = null;//Clear props after each iteration
			
                if (!Associations.ContainsKey(_sid))
                {
                    //Try retrieving from any of the servers
                    Byte[] BinaryForm = new Byte[_sid.BinaryLength];
                    _sid.GetBinaryForm(BinaryForm, 0);

                     StringBuilder AccountBuff = new StringBuilder();
                    uint AccountBufSz = (uint)AccountBuff.Capacity;

                    StringBuilder DomainBuff = new StringBuilder();
                    uint DomainBufSz = (uint)DomainBuff.Capacity;


                    SID_NAME_USE peUse = new SID_NAME_USE();
                    
                    //pass NULL as the server name to perform a local, lookup
                    foreach (string server in computers)
                    {
                        bool sidFoundStatus = LookupAccountSid(server,
                           BinaryForm,
                           AccountBuff,
                           ref AccountBufSz,
                           DomainBuff,
                           ref DomainBufSz,
                           out peUse);

                        if (sidFoundStatus)
                        {
                            success = true;
                            break;
                        }

                        //try again with larger buffers if they were too small

                        Win32Err = Marshal.GetLastWin32Error();
                        if (Win32Err == ERROR_INSUFFICIENT_BUFFER)
                        {
                            AccountBuff.EnsureCapacity((int)AccountBufSz);
                            DomainBuff.EnsureCapacity((int)DomainBufSz);
                            if (LookupAccountSid(server,
                                BinaryForm,
                                AccountBuff,
                                ref AccountBufSz,
                                DomainBuff,
                                ref DomainBufSz,
                                out peUse))
                            {
                                success = true;
                                break;
                            }
                            else
                            {
                                LastError = new Win32Exception(Marshal.GetLastWin32Error());
                            }
                        }
                    }

                    //If Success, then update the name to form of Domain\User
                    if (success)
                    {
                        if (!string.IsNullOrEmpty(DomainBuff.ToString()) &&
                            !string.IsNullOrEmpty(AccountBuff.ToString()))
                        {
                            name = string.Format(@"{0}\{1}", DomainBuff.ToString(), AccountBuff.ToString());
                        }
                        else if (!string.IsNullOrEmpty(DomainBuff.ToString()))
                        {
                            name = DomainBuff.ToString();
                        }
                        else if (!string.IsNullOrEmpty(AccountBuff.ToString()))
                        {
                            name = AccountBuff.ToString();
                        }
                        else
                        {
                            success = false;//since we couldn't get anything from the call;
                        }
                    }

                    Associations[_sid] = name;//сохранить SID в Associations
                }
                else
                {
                    name = Associations[_sid];
                    if (name == null)
                        success = false;
                    else
                        success = true;
                }         

            return success;
        }

        /// <summary>
        /// Метод вызывает внутренние библиотеки Windows (файл system/advapi32.dll) используемые для обмена с контроллером домена
        /// </summary>
        /// <param name="name">name of computer on wich to generate the query</param>
        /// <param name="sid">byte array representation of SID</param>
        /// <param name="accountBuff">string builder object receiving the account name</param>
        /// <param name="accountBufSz">size of the string builder object containing account name</param>
        /// <param name="domainBuff">string builder object receiving the DOMAIN name</param>
        /// <param name="domainBufSz">размер, выделенный под объект string builder  содержащий domain name</param>
        /// <param name="nUse">контроллирует элементы перечисления SID_NAME_USE.</param>
        /// <returns>true if found else false</returns>
        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool LookupAccountSid(
            string name,
            [MarshalAs(UnmanagedType.LPArray, SizeConst = 0)] Byte[] sid,
            System.Text.StringBuilder accountBuff,
            ref uint accountBufSz,
            System.Text.StringBuilder domainBuff,
            ref uint domainBufSz,
            out SID_NAME_USE nUse);
    }
}
