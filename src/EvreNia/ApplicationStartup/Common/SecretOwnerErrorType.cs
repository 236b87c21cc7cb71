namespace EvreNia.ApplicationStartup.Common
{
    /// <summary>
    /// NoError is the first member, so it is also the default value of the enum.
    /// </summary>
    internal enum SecretOwnerErrorType
    {
        /// <summary>
        /// Nincs hiba
        /// </summary>
        NoError,

        /// <summary>
        /// A felhasználó neve nem létezik
        /// </summary> 
        NameNotExists,

        /// <summary>
        /// Hibás jelszó
        /// </summary> 
        Password,

        /// <summary>
        /// Egyéb hiba
        /// </summary> 
        Other
    }
} 
