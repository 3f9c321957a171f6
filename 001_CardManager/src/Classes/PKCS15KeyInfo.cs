/*
 * Adds card-side context to KeyInfo for a PKCS#15 key. Setting MyCard stores the card and builds
 * both helper objects from it. The path and identifier setters only store what they are given. The
 * two get-only properties can be set only inside this class.
 */
using System;
using libASN1;
using libASN1AlgorithmIdentifier;
using libSmartCard;
using libSmartCard.TCOSCardApp;
using libSmartCard.PKCS11;
using libSmartCard.Utility;
using static CardManager.Classes.ConstPool;
using Microsoft.Maui.Handlers;
using libSmartCard.PKCS11.PKCS15TCOSApp;
using libPCSC;
using CardManager.Views;
using UraniumUI.Material.Controls;

namespace CardManager.Classes
{
    public partial class PKCS15KeyInfo : KeyInfo
    {
        private SmartCard card;
        private byte[] applicationPath;
        private string tcosId;
        private byte[] storedKeyHash;

        public SmartCard MyCard
        {
            set
            {
                // The card is stored before either helper is built, and both constructors receive
                // this same reference.
                myCardPkcs15 = value;
                try
                {
                    myPkcs1Helpers = new Pkcs1Helpers(myCardPkcs15);
                }
                catch(Exception e)
                {
                    // If the PKCS#1 helper cannot be built, the exception is swallowed and the
                    // field is left null, so any user of myPkcs1Helpers must test for null. The
                    // Pkcs15 object below is still created.
                    myPkcs1Helpers = null;
                }
                // This runs outside the try block, so an exception here reaches whoever set
                // MyCard, after the card and the PKCS#1 helper fields have already been replaced.
                myPkcs15 = new Pkcs15(myCardPkcs15);
            }
        }
        
        public byte[] ApplicationPathBytes
        {
            set
            {
                // The caller's array is kept by reference, not copied.
                keyPairApplication = value;
            }
        }

        public string TCOSId
        {
            set
            {
                tcosId = value;
            }
        }

        public bool IsRecordBased
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get;
        }

        public byte[] SubjectKeyHash
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get;
        }

    }
}
