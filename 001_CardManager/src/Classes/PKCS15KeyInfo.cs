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
        /// <summary>
        /// Setting the card rebuilds both helpers; if Pkcs1Helpers cannot be built it is left null,
        /// so users must check for null, whereas Pkcs15 is always created.
        /// </summary>
        public SmartCard MyCard
        {
            set
            {
                myCardPkcs15 = value;
                try
                {
                    myPkcs1Helpers = new Pkcs1Helpers(myCardPkcs15);
                }
                catch(Exception e)
                {
                    myPkcs1Helpers = null;
                }
                myPkcs15 = new Pkcs15(myCardPkcs15);
            }
        }
        
        public byte[] ApplicationPathBytes
        {
            set
            {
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


    }
}
