/*
 * Holds the attributes of one key container. Names and IDs are strings, key attributes are bytes
 * and the size is an int. Every property has only a setter, so values can be put in but not read
 * back through the properties.
 */
using System.Runtime.CompilerServices;

namespace CardManager.Classes
{
    public class Container
    {
        private int _Index;
        public int Index
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _Index = value;
            }
        }

        private string _Name;
        public string Name
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _Name = value;
            }
        }

        private string _SecretId;
        public string SecretId
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _SecretId = value;
            }
        }

        private string _Application;
        public string Application
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _Application = value;
            }
        }

        /// <summary>
        /// A byte, so only 0 to 255 fit; the same holds for AlgoId, KeyType and Flags.
        /// </summary>
        private byte _KeyId;
        public byte KeyId
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _KeyId = value;
            }
        }

        private byte _AlgoId;
        public byte AlgoId
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _AlgoId = value;
            }
        }

        /// <summary>
        /// An int, unlike the byte-sized key attributes around it.
        /// </summary>
        private int _Size;
        public int Size
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _Size = value;
            }
        }

        private byte _KeyType;
        public byte KeyType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _KeyType = value;
            }
        }
        private string _CertFile;
        public string CertFile
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _CertFile = value;
            }
        }

        private byte _Flags;
        public byte Flags
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _Flags = value;
            }
        }
    }
}
