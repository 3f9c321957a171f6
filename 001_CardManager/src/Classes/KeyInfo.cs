/*
 * Carries the metadata for one key and its certificate: type, sizes, usage and deletion flags,
 * file and record names, PIN references, application id and rank. Most values are written through
 * set-only properties backed by private fields. Byte-level values such as IdByte,
 * CertificateRecordByte and the byte-array views are read through get-only properties. Static
 * strings name the key types and some identifiers, and static byte-array properties provide
 * generic templates that every instance shares.
 */
namespace CardManager.Classes
{
    public class KeyInfo
    {
        /// <summary>
        /// These static fields are not readonly, so any code can reassign them, and every KeyInfo
        /// instance and caller sees the change at once.
        /// </summary>
        public static string ECC;
        public static string RSA;
        public static string DUAL;
        public static string secp256r1;
        public static string ID_CERT;
        public static string InvalidFileID;

        /// <summary>
        /// Private backing state. Most matching public properties are set-only, so outside code
        /// cannot read these values back through them.
        /// </summary>
        private string keydFile;
        private string certFile;
        private string certificateRecord;
        /// <summary>
        /// The RSA and ECC sizes are kept in separate fields, so one instance can hold both values
        /// at the same time.
        /// </summary>
        private int keysizeinBitsRSA;
        private int keysizeinBitsECC;
        private bool deletable;
        private bool decrypt;
        private bool signature;
        private bool privateFileThere;
        private bool publicFileThere;
        private bool certthere;
        private bool keyfileEmpty;
        private string appName;
        private string name;
        private string id;
        private string pintouse;
        private string privateKeyFile;
        private string privateKeyRecordOffset;
        private string publicKeyFile;
        private string publicKeyRecord;
        private string nullPinString;
        /// <summary>
        /// These are stored as single bytes, so each PIN reference lies in the range 0 to 255.
        /// </summary>
        private byte primaryCardPin;
        private byte primaryResetPin;
        private bool recordOriented;
        private bool certDeletable;
        private string aid;
        /// <summary>
        /// CertHelper.CertCache has its own separate Rank, which is not tied to this field.
        /// </summary>
        private int rank;

        /// <summary>
        /// bRecord defaults to false. C# compiles default argument values into each call site, so a
        /// changed default reaches callers only after they are recompiled.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public KeyInfo(bool bRecord = false) { }

        /// <summary>
        /// This is a per-instance array, unlike the static GenericKeyDRecordECC template that all
        /// instances share.
        /// </summary>
        public byte[] KeyDRecordECC
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get;
        }

        /// <summary>
        /// As a static get-only auto-property, it can be assigned only by the static constructor or
        /// an initializer. Every read returns the same array, so writing into it changes the
        /// template for all callers.
        /// </summary>
        public static byte[] GenericKeyDRecord
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get;
        }

        /// <summary>
        /// The same sharing rule as GenericKeyDRecord applies here: a write into the returned array
        /// affects every reader.
        /// </summary>
        public static byte[] GenericKeyDRecordECC
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get;
        }

        /// <summary>
        /// The key type is a string, not an enum, so nothing in the type restricts it to the static
        /// ECC, RSA or DUAL names.
        /// </summary>
        public string KeyType
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get;
        }

        /// <summary>
        /// Get-only auto-properties in a class can be assigned only in a constructor or
        /// initializer. Their values therefore stay fixed for the object's lifetime, even when
        /// related set-only properties are called later.
        /// </summary>
        public bool Local
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get;
        }

        public bool SetMSEAlgoID
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get;
        }

        public byte IdByte
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get;
        }

        public byte IdLocal
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get;
        }

        public bool PrivateKeyFileValid
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get;
        }

        /// <summary>
        /// Each read returns the same array instance, so a caller that modifies its contents
        /// changes what later readers see.
        /// </summary>
        public byte[] PublicKeyFileBytes
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get;
        }

        /// <summary>
        /// This property is set-only and has no getter, so code outside KeyInfo cannot read the
        /// value back through it; the same holds for the other set-only properties below.
        /// </summary>
        public string KeyDFile
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set { }
        }

        public string CertificateFile
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set { }
        }

        /// <summary>
        /// The same shared-array rule as PublicKeyFileBytes applies: copy the array before changing
        /// it.
        /// </summary>
        public byte[] CertificateFileBytes
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get;
        }

        public string CertificateRecord
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set { }
        }

        public byte CertificateRecordByte
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get;
        }

        /// <summary>
        /// This flag is separate from Deletable, so the certificate and the key can carry different
        /// deletion settings.
        /// </summary>
        public bool CertDeletable
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set { }
        }

        public bool RecordOriented
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set { }
        }

        public string Aid
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set { }
        }

        public bool KeyfileEmpty
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set { }
        }

        public bool Certthere
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set { }
        }

        public bool PublicFileThere
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set { }
        }

        public bool PrivateFileThere
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set { }
        }

        /// <summary>
        /// Signature and Decrypt are independent flags, so a key can be marked for both uses, one
        /// of them or neither.
        /// </summary>
        public bool Signature
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set { }
        }

        public bool Decrypt
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set { }
        }

        public bool Deletable
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set { }
        }

        /// <summary>
        /// The PIN to use is taken as a string, while PrimaryCardPin and PrimaryResetPin are single
        /// bytes, so these PIN values are held in different forms.
        /// </summary>
        public string PintoUse
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set { }
        }

        public string Application
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set { }
        }

        public string Name
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set { }
        }

        public string Id
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set { }
        }

        public string PrivateKeyFile
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set { }
        }

        public string PublicKeyFile
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set { }
        }

        public string PublicKeyRecord
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set { }
        }

        /// <summary>
        /// This is the read-only byte counterpart of the string set through PublicKeyRecord. Being
        /// a get-only auto-property, it is not updated when that setter is called later.
        /// </summary>
        public byte PublicKeyRecordByte
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get;
        }

        public string NullPinString
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set { }
        }

        public string PrivateKeyRecordOffset
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set { }
        }

        public byte PrimaryCardPin
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set { }
        }

        public byte PrimaryResetPin
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set { }
        }

        public int KeysizeinBitsECC
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set { }
        }

        public int KeysizeinBitsRSA
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set { }
        }

        /// <summary>
        /// Like the other get-only auto-properties, OnlyCertificate, CanECC and IsRSA hold what
        /// construction assigned. They do not follow later calls to setters such as Certthere,
        /// KeysizeinBitsECC or KeysizeinBitsRSA.
        /// </summary>
        public bool OnlyCertificate
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get;
        }

        public bool CanECC
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get;
        }

        public bool IsRSA
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get;
        }

        public int Rank
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set { }
        }

        /// <summary>
        /// Runs once, before the first access to any static member or the creation of the first
        /// instance. Apart from initializers, it is the only place where the static get-only
        /// templates can be assigned.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static KeyInfo() { }
    }
}
