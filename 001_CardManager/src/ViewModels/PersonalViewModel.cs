/*
 * Builds the list of rows that a personal-certificates view shows for the current smart card, one
 * row per certificate or key slot plus optional generated rows, and announces each change through
 * PropertyChanged. The write-only properties store card data, the container list and the selected
 * pinID, and setting PinID starts RefreshData. RefreshData branches on the card type and calls the
 * matching builder: CertCacheToCertData, or CertCacheToCertDataTCOS4 or CertCacheToCertDataTCOS3
 * for TCOS 4/3 cards. Each builder walks MyCerts next to MyKeys (and myContainer), fills a
 * CertData per slot, and lets SetCertDataOptions set the action flags. certsData must be assigned
 * before PinID is set, because each refresh starts by clearing it.
 */
using CardManager.Classes;
using CardManager.Messages;
using CardManager.Strings;
using CardManager.Templates;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Graphics;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using IO = System.IO;
using libSmartCard;
using libSmartCard.Utility.CertHelper;
using libSmartCard.Ciphers;
using libSmartCard.Crypto;
using libSmartCard.Exceptions;
using libSmartCard.I18N;
using libSmartCard.SmartCards;
using libSmartCard.Templates;
using libSmartCard.Types;
using libSmartCard.Utility;

namespace CardManager.ViewModels;

public partial class PersonalViewModel : INotifyPropertyChanged
{
    /// <summary>
    /// Source of the ini settings read by ReadConfig, of the MeID text shown for mobile and FIDO2
    /// cards, and of the development log lines written after each refresh.
    /// </summary>
    public Global GlobalIni;
    public NotificationView NotificationView;

    /// <summary>
    /// Set through MyCertMan. RefreshData builds rows only when this manager and its MyCert are
    /// non-null, and on TCOS 3/4 cards it reloads the container list from it.
    /// </summary>
    private CertificateManager myCertMan;

    public CertificateManager MyCertMan
    {
        set
        {
            myCertMan = value;
            OnPropertyChanged();
        }
    }

    private bool hasDefaultContainer;

    /// <summary>
    /// Containers of the card. RefreshData builds nothing while this is null. The TCOS 3/4 builders
    /// read it at the same index as the current slot, so it must have an entry for each slot they
    /// reach.
    /// </summary>
    private ContainerInfo[] myContainer;

    public bool HasDefaultContainer
    {
        get => hasDefaultContainer;
        set
        {
            hasDefaultContainer = value;
            OnPropertyChanged();
        }
    }

    public MiniDriverContainerInfo[] MyTSECContainer { get; set; }

    /// <summary>
    /// Write-only for callers: the code reads the field directly. Setting it raises MyContainer's
    /// change event.
    /// </summary>
    public ContainerInfo[] MyContainer
    {
        set
        {
            myContainer = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Certificate cache per key slot. Entry i belongs to MyKeys[i], so MyKeys needs at least as
    /// many entries as the builders visit.
    /// </summary>
    public List<CertCache> MyCerts { get; set; }

    /// <summary>
    /// Key descriptors whose aid, fid and rnr are copied into the row of the slot with the same
    /// index in MyCerts.
    /// </summary>
    public KeyInfo[] MyKeys { get; set; }

    /// <summary>
    /// The row list the view binds to. It is cleared and refilled in place on every refresh, so the
    /// instance given to CertsData must not be null.
    /// </summary>
    private List<CertData> certsData;

    public List<CertData> CertsData
    {
        set
        {
            certsData = value;
            OnPropertyChanged();
        }
    }

    public struct KeyIdAndAID
    {
        public string aid;
        public byte keyid;
    }

    /// <summary>
    /// Selected card key ID. Rows for the selected slot and the generated rows store it in
    /// HashCode, and the builders test it to decide whether the "Erzeugen" row or a "does not
    /// exists" row is added.
    /// </summary>
    private byte pinID;

    /// <summary>
    /// Setting the ID refreshes the list immediately, so certsData, GlobalIni and the card data
    /// should be in place before this setter runs.
    /// </summary>
    public byte PinID
    {
        set
        {
            pinID = value;
            OnPropertyChanged();
            RefreshData();
        }
    }

    private bool useCSP;

    public bool UseCSP
    {
        set
        {
            useCSP = value;
            OnPropertyChanged();
        }
    }

    private bool? gAKP;

    public bool? GAKP
    {
        set
        {
            gAKP = value;
            OnPropertyChanged();
        }
    }

    private bool useCSP11;

    public bool UseCSP11
    {
        set
        {
            useCSP11 = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Gates key import, key deletion and the "Erzeugen" row in the builders. RefreshData resets it
    /// to false at the start of each pass.
    /// </summary>
    private bool isEnabledWartung;

    public bool IsEnabledWartung
    {
        set
        {
            isEnabledWartung = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// RefreshData first sets this to false after building rows, then to true whenever the
    /// container list is non-empty. Its final value depends only on the container count.
    /// </summary>
    private bool certsDataSortAscending;

    public bool CertsDataSortAscending
    {
        get => certsDataSortAscending;
        internal set
        {
            certsDataSortAscending = value;
            OnPropertyChanged();
        }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// CallerMemberName fills in the calling property's name, so each setter reports itself without
    /// a string literal.
    /// </summary>
    protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Only the exact text "true" switches a flag on: "True" or "1" read as false. The defaults are
    /// USE_CSP off and USE_CSP11 on. The fields are written directly, so no change event is raised.
    /// </summary>
    public void ReadConfig()
    {
        // Example: a missing USE_CSP key returns "false", so useCSP is false. A missing USE_CSP11
        // key returns "true", so useCSP11 is true.
        useCSP = GlobalIni.vReadIni("Configuration", "USE_CSP", "false") == "true";
        useCSP11 = GlobalIni.vReadIni("Configuration", "USE_CSP11", "true") == "true";
    }

    /// <summary>
    /// Rebuilds certsData for the current card. It branches on the card class, fills rows for the
    /// TCOS and NPA families, adds the PIV row when the TSEC minidriver is used, and finally raises
    /// CertsData with the sort flag set.
    /// </summary>
    public void RefreshData()
    {
        // The WaitCursor is disposed when the block ends, so the busy cursor also ends when an
        // exception leaves the block.
        using (new WaitCursor())
        {
            // The old rows are removed first. When myContainer is null the list stays empty and
            // CertsData is not raised in this pass.
            certsData.Clear();
            IsEnabledWartung = false;
            // Everything below, including the final myContainer.Length check, relies on this
            // non-null test.
            if (myContainer is not null)
            {
                // The settings are re-read on every refresh, so a change in the ini file takes
                // effect on the next pass.
                ReadConfig();
                byte[] cidSerial;
                UICCType uiccType;

                // A mobile-ID card only gets its MeID copied. No rows are added for it, and
                // maintenance stays off.
                if (Global.CurrentSmartCard is SmartCard_TCOSMobileID myTCOSMobile)
                {
                    if ((myCertMan is not null) && (myCertMan.MyCert is not null))
                    {
                        CertCacheToCertDataTCOSMobile(myTCOSMobile);
                        CertsDataSortAscending = false;
                        OnPropertyChanged(nameof(CertsData));
                    }

                    IsEnabledWartung = false;
                }
                else if (Global.CurrentSmartCard is SmartCard_TCOS40_NPA
                         || Global.CurrentSmartCard is SmartCard_TCOS30_NPA)
                {
                    // The serial output is only written here. Only the UICC type is used, to
                    // decide maintenance mode below.
                    if (Global.CurrentSmartCard is SmartCard_TCOS40_NPA mytcos40NPA)
                    {
                        mytcos40NPA.GetSerialNoAndUICCType(out cidSerial, out uiccType);
                    }
                    else if (Global.CurrentSmartCard is SmartCard_TCOS30_NPA mytcos30NPA)
                    {
                        mytcos30NPA.GetSerialNoAndUICCType(out cidSerial, out uiccType);
                    }
                    else
                    {
                        // Needed so uiccType is definitely assigned for the compiler, because it
                        // cannot prove that one of the two type tests above matched.
                        uiccType = UICCType.Unknown;
                    }

                    if (myCertMan is not null)
                    {
                        if (myCertMan.MyCert is not null)
                        {
                            // NPA rows need the cached certificates and a valid secure-messaging
                            // session. Without them this branch adds no rows.
                            if (MyCerts is not null && SecureMessaging.SessionValid)
                            {
                                MessageCapsule myMessageCapsule;
                                myMessageCapsule = new MessageCapsule(this, StatusMessage.IndexStatusMessage);
                                // The READCERT status message is queued only when the manager
                                // reports at least one container.
                                if (myCertMan.ContainerCount > 0)
                                {
                                    myMessageCapsule.AddMessage(StatusMessage.GetInstance("READCERT"));
                                }

                                CertCacheToCertData();
                                CertsDataSortAscending = false;
                                OnPropertyChanged(nameof(CertsData));
                            }
                        }
                    }

                    // Maintenance is enabled only for the UICC_JAVACARD_DESFIRE type. The rows
                    // built above were made while the flag was still false from the start of this
                    // method, so the import and delete flags and the "Erzeugen" row that depend on
                    // it were off during that build.
                    IsEnabledWartung = uiccType == UICCType.UICC_JAVACARD_DESFIRE;
                }
                else if (Global.CurrentSmartCard is SmartCard_TCOS40
                         || Global.CurrentSmartCard is SmartCard_TCOS30)
                {
                    Debug.WriteLine("RefreshData for TCOS30/40");
                    if (myCertMan is not null)
                    {
                        if (myCertMan.MyCert is not null)
                        {
                            Debug.WriteLine("RefreshData for TCOS30/40 with certificates");
                            if (MyCerts is not null)
                            {
                                Debug.WriteLine("RefreshData for TCOS30/40 with certificates and mycerts");
                                // The container list is reloaded from the manager before building,
                                // because the TCOS 3/4 builders compare each slot's AID with
                                // myContainer at the same index.
                                myContainer = myCertMan.ContainerInfo();
                                MyContainer = myContainer;
                                CertCacheToCertData();
                                CertsDataSortAscending = false;
                                OnPropertyChanged(nameof(CertsData));

                                CertsDataSortAscending = false;
                                OnPropertyChanged(nameof(CertsData));
                            }
                        }
                    }
                }
                else if (Global.CurrentSmartCard is SmartCard_Fido2)
                {
                    // For FIDO2 cards only the MeID text is copied. No rows are added.
                    GlobalIni.MeID.Text = Global.CurrentSmartCard.MeID;
                }

                // With the TSEC minidriver a fixed "Carte PIV" row is appended. Its Rank is 10, it
                // carries the selected pinID, and every action is disabled.
                if (Global.UseTSECMinidriver)
                {
                    CertData certData = new()
                    {
                        Id = CP.AUTO_GENERATED,
                        Subject = "Carte PIV",
                        IssuedBy = "",
                        Expires = "",
                        Rank = 10,
                        Icon = FontAwesomeIcons.UserCheck,
                        HashCode = pinID,
                        IconColor = Colors.Orange,
                        IsEnabledSave = false,
                        IsEnabledRegistrieren = false,
                        IsEnabledDeregistrieren = false,
                        IsEnabledMarkDefault = false,
                        IsEnabledRenew = false,
                        IsEnabledGenerate = false,
                        IsEnabledRequest = false,
                        IsEnabledDelete = false,
                        IsEnabledCheck = false,
                        IsEnabledCreateRSA2048 = false,
                        IsEnabledCreateRSA3072 = false,
                        IsEnabledCreateECCNist = false,
                        IsEnabledCreateECCBrainpool = false,
                        IsEnabledGAKP = false,
                        IsEnabledDeleteKey = false,
                    };
                    certsData.Add(certData);
                }

                // The sort direction becomes ascending only when containers exist. In both cases
                // CertsData is raised so the view re-reads the list.
                if (myContainer.Length > 0)
                {
                    CertsDataSortAscending = true;
                    OnPropertyChanged(nameof(CertsData));
                }
                else
                {
                    OnPropertyChanged(nameof(CertsData));
                }

                // Logs the row count through the development channel. The empty case gets its own
                // fixed text.
                if (certsData.Count > 0)
                {
                    GlobalIni.DevelopmentMessage($"PersonalViewModel.RefreshData certsData.Count = {certsData.Count}");
                }
                else
                {
                    GlobalIni.DevelopmentMessage("PersonalViewModel.RefreshData certsData.Count = 0");
                }
            }
        }
    }

    /// <summary>
    /// Copies the MeID from the card's MyNEXU into both the card and the UI text. A null meid
    /// leaves both as they were.
    /// </summary>
    private void CertCacheToCertDataTCOSMobile(SmartCard_TCOSMobileID myCard)
    {
        if (myCard.MyNEXU.meid != null)
        {
            GlobalIni.MeID.Text = myCard.MeID = myCard.MyNEXU.meid;
        }
    }

    /// <summary>
    /// Builds one row per cached certificate slot for non-TCOS cards and hands TCOS 4/3 cards to
    /// their own builders. Rank sets each row's kind: 1 certificate, 2 existing key pair, 4 the
    /// slot with PinID 128, 7 certificate import available, 3 the generated "Erzeugen" row. Without
    /// a readable reader or a valid session, nothing is built and no status is reported.
    /// </summary>
    public void CertCacheToCertData()
    {
        StatusMessage statusMessage = null;
        ICardIfdClient myIfdClient = Global.MyIfdClient;
        // Both the reader and the secure-messaging session must be usable. Otherwise statusMessage
        // stays null and the method returns at the end without adding rows.
        if (Global.IFDClientIsReadable(myIfdClient) && SecureMessaging.SessionValid)
        {
            // The TCOS builders handle their own status messages. The early returns keep the
            // generic loop below from also running for these cards.
            if (Global.CurrentSmartCard is SmartCard_TCOS40)
            {
                CertCacheToCertDataTCOS4();
                return;
            }

            if (Global.CurrentSmartCard is SmartCard_TCOS30)
            {
                CertCacheToCertDataTCOS3();
                return;
            }

            // One status message collects per-slot progress, expiry notices and the final reader
            // status for this pass.
            statusMessage = StatusMessage.GetInstance("CERTOPTIONS", pinID.ToStringS());
            CardFileStatus ecStatus;
            // One cipher instance is reused for every slot's CardFileStatus query in the loop.
            Cipher mp5Cipher = Cipher.InitCipher(CipherAlgorithms.BDH_CBC);
            // Loops over MyCerts.Count and reads MyKeys[i] in the initializer, so MyKeys must be
            // at least as long as MyCerts.
            for (int i = 0; i < MyCerts.Count; i++)
            {
                CertData certData = new()
                {
                    AID = MyKeys[i].aid,
                    FID = MyKeys[i].fid,
                    RNR = MyKeys[i].rnr,
                    IsEnabledSave = false,
                    IsEnabledRegistrieren = false,
                    IsEnabledDeregistrieren = false,
                    IsEnabledMarkDefault = false,
                    IsEnabledRenew = false,
                    IsEnabledGenerate = false,
                    IsEnabledRequest = false,
                    IsEnabledDelete = false,
                    IsEnabledCheck = false,
                    IsEnabledCreateRSA2048 = false,
                    IsEnabledCreateRSA3072 = false,
                    IsEnabledCreateECCNist = false,
                    IsEnabledCreateECCBrainpool = false,
                    IsEnabledDeleteKey = false,
                    Icon = FontAwesomeIcons.Certificate
                };
                CertCache c = MyCerts[i];
                // Queries the card-file state for this slot's own PinID. The usb output is not
                // used further.
                ecStatus = Ciphers.CardFileStatus(c.PinID, mp5Cipher, out bool usb);
                // When the status reports geaendert and a certificate is cached, the encoded
                // certificate is rebuilt from the returned binary and the cache is re-parsed.
                // Later reads of MyCert, Subject and Expires then see the restored data.
                if (ecStatus.geaendert && c.encodedCert is not null)
                {
                    c.encodedCert = Ciphers.RestoreCardKeyStatus(c.encodedCert, ecStatus.binary);
                    c.ParseAndUpdateCache();
                }

                // Records slot i as processed in the status message before the row is classified.
                statusMessage.Add(i);
                bool certDataDone = false;
                if (c.encodedCert is not null)
                {
                    X509Certificate2 x509Certificate = c.MyCert;
                    if (x509Certificate is not null)
                    {
                        DateTimeOffset notAfter = x509Certificate.NotAfter;
                        DateTimeOffset now = DateTimeOffset.Now;
                        bool expired;
                        // The comparison is inclusive, so a certificate whose NotAfter equals the
                        // current time already counts as expired. It gets a red icon and an
                        // OrangeRed row.
                        if (notAfter <= now)
                        {
                            statusMessage.AddTemplate(new StatusMessage(CP.CERT_EXPIRED));
                            expired = true;
                            certData.Icon = FontAwesomeIcons.Certificate;
                            certData.IconColor = Colors.Red;
                        }
                        else
                        {
                            expired = false;
                        }

                        // Rank 1 marks a certificate row. SetCertDataOptions later enables Check
                        // for it, since its rank is below 7.
                        certData.Rank = 1;
                        certData.RowColor = expired ? Colors.OrangeRed : Colors.White;
                        certData.Subject = c.Subject;
                        certData.IssuedBy = c.Issuer;
                        certData.Expires = c.Expires;
                        certData.HashCode = c.HashCode;
                        // The row is the certificate's, expired or not; the branches below are for
                        // slots without one.
                        certDataDone = true;
                    }
                }

                // The empty branch is deliberate: a certificate row needs no further
                // classification, and the else-if chain below runs only for slots without a parsed
                // certificate.
                if (certDataDone)
                {
                }
                else if (c.PinID == pinID)
                {
                    // The selected slot without a certificate shows as an existing key pair. Its
                    // HashCode is pinID, which later keeps the "Erzeugen" row from being added.
                    certData.Rank = 2;
                    certData.RowColor = Colors.White;
                    certData.Subject = $"CardKeyID {pinID} : {StatusMessage.GetTemplate(CP.KEY_PAIR_ALREADY_EXIST)}";
                    certData.IssuedBy = "";
                    certData.Expires = "";
                    certData.HashCode = pinID;
                    certData.Icon = FontAwesomeIcons.Key;
                    certData.IconColor = Colors.GreenYellow;
                }
                else if (c.PinID == 128)
                {
                    // Import is offered for the PinID 128 slot only on CardOSV53 or CardOSV52
                    // cards whose IsoShortKUR has exactly 3 entries. On any other card the row
                    // shows but import stays off.
                    bool isVisible = false;
                    // Example: on a CardOSV52 card with IsoShortKUR.Length 3, isVisible becomes
                    // true. With length 2 it stays false.
                    if ((Global.CurrentSmartCard is SmartCard_CardOSV53 && c.IsoShortKUR.Length == 3) || (Global.CurrentSmartCard is SmartCard_CardOSV52 && c.IsoShortKUR.Length == 3))
                    {
                        isVisible = true;
                    }

                    // Rank 4 rows carry HashCode 0, so they never count as the selected slot's row
                    // when the "Erzeugen" row is checked.
                    certData.Rank = 4;
                    certData.RowColor = Colors.White;
                    certData.Subject =
                        $"ShortKUR: RND RF Part I. Exist in Terminal without CAR({c.IsoState.EnumToString<IsoState>()},Length:{c.IsoShortKUR.Length}) Counter:{c.SecurityCount}";
                    certData.IssuedBy = CP.TRUSTED_CERT_NOT_FOUND;
                    certData.Expires = "";
                    certData.IsEnabledImport = isVisible;
                    certData.HashCode = 0;
                    certData.Icon = FontAwesomeIcons.Map;
                    certData.IconColor = Colors.Orange;
                }
                else
                {
                    // For any other slot: when no certificate is cached and the card/key-reference
                    // test passes, an import row is offered if the card reports both key halves.
                    // Otherwise the slot is shown as an existing key pair.
                    bool importAvailable = false;
                    if (c.encodedCert is null)
                    {
                        // For the CardOS families the test is SCopy(1, 1) of the private key
                        // reference against "02". For TCOS_G1Signature_3_0 the whole reference
                        // must be "0101". idOnDemand cards always pass.
                        if (
                            (
                                Global.CurrentSmartCard is SmartCard_CardOS52 &&
                                c.PrivateKeyRef.IsoKeyReference.SCopy(1, 1) == "02"
                            )
                            ||
                            (
                                Global.CurrentSmartCard is SmartCard_TCOS_G1Signature_3_0 &&
                                c.PrivateKeyRef.IsoKeyReference == "0101"
                            )
                            ||
                            (
                                Global.CurrentSmartCard is SmartCard_CardOSV53 &&
                                c.PrivateKeyRef.IsoKeyReference.SCopy(1, 1) == "02"
                            )
                            ||
                            (
                                Global.CurrentSmartCard is SmartCard_CardOSV52 &&
                                c.PrivateKeyRef.IsoKeyReference.SCopy(1, 1) == "02"
                            )
                            ||
                                Global.CurrentSmartCard is SmartCard_idOnDemand
                        )
                        {
                            Cipher mp6Cipher = Cipher.InitCipher(CipherAlgorithms.BDH_CBC);
                            // This query uses the selected pinID, not the slot's PinID, so every
                            // slot reaching here in one pass gets the same answer.
                            CardFileStatus ecStatus2 = Ciphers.CardFileStatus(pinID, mp6Cipher, out bool _);
                            if (ecStatus2.privateKeyExists && ecStatus2.publicKeyExists)
                            {
                                certData.Rank = 7;
                                certData.RowColor = Colors.White;
                                certData.Subject = $"Certificate import for CardKeyID {pinID} available";
                                certData.IssuedBy = CP.TRUSTED_TSE_TCOS3_KEY_AVAILABLE_CERT_MISSED;
                                certData.Expires = "";
                                certData.HashCode = pinID;
                                certData.IsEnabledImport = true;
                                certData.IconColor = Colors.Orange;
                                importAvailable = true;
                            }
                        }
                    }

                    // Also reached when the slot has a certificate that did not parse, since
                    // importAvailable is only set inside the no-certificate path.
                    if (!importAvailable)
                    {
                        certData.Rank = 2;
                        certData.RowColor = Colors.White;
                        certData.Subject = $"CardKeyID {pinID} : {CP.KEY_PAIR_ALREADY_EXIST}";
                        certData.IssuedBy = "";
                        certData.Expires = "";
                        // Import needs both a previously imported key and maintenance mode. The
                        // delete flag set next is overwritten by SetCertDataOptions below.
                        certData.IsEnabledImport = c.HasImported && isEnabledWartung;
                        certData.IsEnabledDeleteKey = c.HasPrivateKey && c.HasPublicKey;
                        certData.HashCode = c.HashCode;
                        certData.IconColor = Colors.Orange;
                    }
                }

                // The flags are applied after classification because they depend on the rank set
                // above. IsEnabledImport is not touched by it, so the value chosen in the branches
                // survives.
                SetCertDataOptions(certData, c);

                // This runs after SetCertDataOptions so that read-TSE mode wins over the delete
                // flag computed there.
                if (Global.isReadTSE_Mode)
                {
                    certData.IsEnabledDeleteKey = false;
                }

                // Rows are added in slot order. Sorting is left to the sort flag raised by
                // RefreshData.
                certsData.Add(certData);

                // The reader status is written into the status message after every slot while the
                // reader stays readable, not only once after the loop.
                if (Global.IFDClientIsReadable(myIfdClient))
                {
                    statusMessage.Finished(I18NSupport.TranslateStatusWord(myIfdClient.SmartCardReaderError));
                }
            }

            bool entryCreateRSA2048 = false;
            bool entryCreateRSA3072 = false;
            bool entryCreateECCNist = false;
            bool entryCreateECCBrainpool = false;
            bool entryGAKP = false;
            bool entryDeleteKey = false;

            // Combines the options of all cached certificates with OR. Example: if only the second
            // of three caches has CreateRSA2048 set, entryCreateRSA2048 ends true and the
            // "Erzeugen" row offers RSA 2048.
            void AddEntryOptions(CertCache cert)
            {
                entryCreateRSA3072 |= cert.CreateRSA3072;
                entryCreateRSA2048 |= cert.CreateRSA2048;
                entryCreateECCNist |= cert.CreateECCNist;
                entryCreateECCBrainpool |= cert.CreateECCBrainpool;
                // GAKP is offered when any cache has HasGAKP true and no entry yet. A null HasGAKP
                // counts as false.
                entryGAKP |= cert.HasGAKP.GetValueOrDefault() && !cert.EntryExists;
                entryDeleteKey |= !cert.EntryExists;
            }

            foreach (CertCache myCert in MyCerts)
            {
                AddEntryOptions(myCert);
            }

            // The generated "Erzeugen" row is built with every action off. Its options are filled
            // in only when it is actually added below.
            CertData certData2 = new()
            {
                Id = CP.AUTO_GENERATED,
                Subject = "Erzeugen",
                IssuedBy = "Automatisch erzeugen",
                Expires = "",
                Rank = 3,
                Icon = FontAwesomeIcons.Key,
                HashCode = pinID,
                RowColor = Colors.White,
                IconColor = Colors.Orange,
                IsEnabledSave = false,
                IsEnabledRegistrieren = false,
                IsEnabledDeregistrieren = false,
                IsEnabledMarkDefault = false,
                IsEnabledRenew = false,
                IsEnabledGenerate = false,
                IsEnabledRequest = false,
                IsEnabledDelete = false,
                IsEnabledCheck = false,
                IsEnabledCreateRSA2048 = false,
                IsEnabledCreateRSA3072 = false,
                IsEnabledCreateECCNist = false,
                IsEnabledCreateECCBrainpool = false,
                IsEnabledGAKP = false,
                IsEnabledDeleteKey = false,
                KeyType = CP.AUTO_GENERATED,
            };
            // Looks for any row already tied to the selected pinID through HashCode. Certificate
            // rows whose own hash happens to equal pinID also count.
            bool rowForPin = false;
            foreach (CertData row in certsData)
            {
                if (row.HashCode == pinID)
                {
                    rowForPin = true;
                    break;
                }
            }

            // The "Erzeugen" row is added only when no row belongs to the selected slot and
            // maintenance is on. On NPA cards maintenance is still false here, so the row is not
            // added in that path.
            if (!rowForPin && isEnabledWartung)
            {
                certData2.IsEnabledSave = false;
                certData2.IsEnabledRegistrieren = false;
                certData2.IsEnabledDeregistrieren = false;
                certData2.IsEnabledMarkDefault = false;
                certData2.IsEnabledRenew = false;
                certData2.IsEnabledGenerate = false;
                certData2.IsEnabledRequest = false;
                certData2.IsEnabledDelete = false;
                certData2.IsEnabledCheck = false;
                certData2.IsEnabledCreateRSA2048 = entryCreateRSA2048;
                certData2.IsEnabledCreateRSA3072 = entryCreateRSA3072;
                certData2.IsEnabledCreateECCNist = entryCreateECCNist;
                certData2.IsEnabledCreateECCBrainpool = entryCreateECCBrainpool;
                certData2.IsEnabledGAKP = entryGAKP;
                certData2.IsEnabledDeleteKey = entryDeleteKey;
                certsData.Add(certData2);
            }
        }

        // A null statusMessage means the reader or session check failed, so there is nothing to
        // finish.
        if (statusMessage is null)
        {
            return;
        }

        // Finishes with CARDCOMMANDERROR when no card is present; otherwise with the translated
        // status word of the reader's last error.
        statusMessage.Finished(Global.CurrentSmartCard is null
            ? CP.CARDCOMMANDERROR
            : I18NSupport.TranslateStatusWord(myIfdClient.SmartCardReaderError));
    }

    /// <summary>
    /// CertCacheToCertDataTCOS4
    /// </summary>
    private void CertCacheToCertDataTCOS4()
    {
        // Row builder for TCOS 4 cards. A slot becomes a certificate row only when its cached AID
        // equals the container AID at the same index. A cached but unmatched certificate can
        // become an import row, numbered by a running container counter, and on the contact reader
        // the import is started at once.
        StatusMessage statusMessage;
        EntryOptionFlags entryOptionFlags;
        bool found = false;
        ICardIfdClient myIfdClient = Global.MyIfdClient;
        int containerNumber = 0;
        // Without a readable reader or a valid session, this method only adds the "does not
        // exists" row for pinID 6 in the else branch.
        if (Global.IFDClientIsReadable(myIfdClient) && SecureMessaging.SessionValid)
        {
            statusMessage = StatusMessage.GetInstance("CERTOPTIONS", pinID.ToStringS());
            // The loop runs over MyCerts.Count but also indexes myContainer[i] for parsed
            // certificates, so the container list must be at least that long.
            for (int i = 0; i < MyCerts.Count; i++)
            {

                CertData certData = new()
                {
                    AID = MyKeys[i].aid,
                    FID = MyKeys[i].fid,
                    RNR = MyKeys[i].rnr,
                    IsEnabledSave = false,
                    IsEnabledRegistrieren = false,
                    IsEnabledDeregistrieren = false,
                    IsEnabledMarkDefault = false,
                    IsEnabledRenew = false,
                    IsEnabledGenerate = false,
                    IsEnabledRequest = false,
                    IsEnabledDelete = false,
                    IsEnabledDeleteKey = false,
                    IsEnabledCheck = false,
                    IsEnabledCreateRSA2048 = false,
                    IsEnabledCreateRSA3072 = false,
                    IsEnabledCreateECCNist = false,
                    IsEnabledCreateECCBrainpool = false,
                };

                CertCache c = MyCerts[i];
                // found is reset per slot. After the loop it holds the result of the last slot
                // only.
                found = false;
                if (c.encodedCert is not null)
                {
                    X509Certificate2 x509Certificate = c.MyCert;
                    if (x509Certificate is not null)
                    {
                        DateTimeOffset notAfter = x509Certificate.NotAfter;
                        DateTimeOffset now = DateTimeOffset.Now;
                        bool expired;
                        if (notAfter <= now)
                        {
                            statusMessage.AddTemplate(new StatusMessage(CP.CERT_EXPIRED));
                            expired = true;
                            certData.Icon = FontAwesomeIcons.Certificate;
                            certData.IconColor = Colors.Red;
                        }
                        else
                        {
                            expired = false;
                        }

                        // A certificate is shown only when its AID equals the container's AID at
                        // the same position. An expired match still yields a rank 1 row.
                        if (c.AID == myContainer[i].AID)
                        {
                            found = true;
                            certData.Rank = 1;
                            certData.RowColor = expired ? Colors.OrangeRed : Colors.White;
                            certData.Subject = c.Subject;
                            certData.IssuedBy = c.Issuer;
                            certData.Expires = c.Expires;
                            certData.HashCode = c.HashCode;
                            // Only expired certificate rows get their action flags from
                            // SetCertDataOptions. A valid certificate row keeps the all-false
                            // flags from its initializer.
                            if (expired)
                            {
                                SetCertDataOptions(certData, c);
                            }

                            certsData.Add(certData);
                        }
                        else
                        {
                            found = false;
                        }
                    }
                    else
                    {
                        found = false;
                    }
                }
                else
                {
                    found = false;
                }

                statusMessage.Add(i);
                // Import rows are considered only for slots that do hold an encoded certificate
                // but did not match or did not parse. Slots without any certificate add no row
                // here.
                if (!found && c.encodedCert is not null)
                {
                    if (
                    (Global.CurrentSmartCard is SmartCard_CardOS52 && c.PrivateKeyRef.IsoKeyReference.SCopy(1, 1) == "02")
                    || (Global.CurrentSmartCard is SmartCard_TCOS_G1Signature_3_0 && c.PrivateKeyRef.IsoKeyReference == "0101")
                    || (Global.CurrentSmartCard is SmartCard_CardOSV53 && c.PrivateKeyRef.IsoKeyReference.SCopy(1, 1) == "02")
                    || (Global.CurrentSmartCard is SmartCard_CardOSV52 && c.PrivateKeyRef.IsoKeyReference.SCopy(1, 1) == "02")
                    || (Global.CurrentSmartCard is SmartCard_idOnDemand))
                    {
                        // containerNumber counts import rows, not slot indexes. Example: if slots
                        // 0 and 3 qualify, they read myContainer[0] and myContainer[1].
                        containerNumber++;
                        certData.Rank = 7;
                        certData.RowColor = Colors.White;
                        // Indexing with ^1 reads the last entry of OmittedCertificates, so that
                        // list must not be empty for the container in question.
                        certData.Subject =
                            $"Certificate {myContainer[containerNumber - 1].OmittedCertificates[^1]} import for container {containerNumber} available";
                        certData.IssuedBy = CP.TRUSTED_TSE_TCOS3_KEY_AVAILABLE_CERT_MISSED;
                        certData.IsEnabledImport = c.HasImported && this.isEnabledWartung;
                        certData.IsEnabledDeleteKey = c.HasPrivateKey && c.HasPublicKey && this.isEnabledWartung;
                        certData.Expires = "";
                        certData.HashCode = c.HashCode;
                        certData.IconColor = Colors.Orange;
                        SetCertDataOptions(certData, c);
                        certsData.Add(certData);

                        // The automatic import is started only when the current reader is the
                        // contact reader. On other readers the row just offers manual import.
                        if (Global.CurrentIfdName == IfdName.ContactIfd)
                        {
                            Debug.WriteLine("CertCacheToCertDataTCOS4 -> Calling import for missing entry. {0}", c.Subject);
                            ImportMissedCertificateAsync(c); // AutoImport
                        }
                    }
                }
            }
            // Only the copy entryOptionFlags2 collects the options. Because EntryOptionFlags is
            // copied by value, the original stays at its default.
            entryOptionFlags = default;
            EntryOptionFlags entryOptionFlags2 = entryOptionFlags;
            foreach (CertCache myCert in MyCerts)
            {
                entryOptionFlags2.entryCreateRSA2048 |= myCert.CreateRSA2048;
                entryOptionFlags2.entryCreateRSA3072 |= myCert.CreateRSA3072;
                entryOptionFlags2.entryCreateECCNist |= myCert.CreateECCNist;
                entryOptionFlags2.entryCreateECCBrainpool |= myCert.CreateECCBrainpool;
                // Without maintenance, the GAKP and delete options are forced back to false on
                // every pass, so they end false whatever any cache reports.
                if (isEnabledWartung)
                {
                    entryOptionFlags2.entryGAKP |= myCert.HasGAKP.GetValueOrDefault() && !myCert.EntryExists;
                    entryOptionFlags2.entryDeleteKey |= !myCert.EntryExists;
                }
                else
                {
                    entryOptionFlags2.entryGAKP = false;
                    entryOptionFlags2.entryDeleteKey = false;
                }
            }
            entryOptionFlags = default;
            // The "Erzeugen" row for TCOS 4 carries HashCode 0, unlike the generic builder's
            // pinID.
            CertData certData3 = new()
            {
                Id = CP.AUTO_GENERATED,
                Subject = "Erzeugen",
                IssuedBy = "Automatisch erzeugen",
                Expires = "",
                Rank = 3,
                Icon = FontAwesomeIcons.Key,
                HashCode = 0,
                RowColor = Colors.White,
                IconColor = Colors.Orange,
                IsEnabledSave = false,
                IsEnabledRegistrieren = false,
                IsEnabledDeregistrieren = false,
                IsEnabledMarkDefault = false,
                IsEnabledRenew = false,
                IsEnabledGenerate = false,
                IsEnabledRequest = false,
                IsEnabledDelete = false,
                IsEnabledCheck = false,
                IsEnabledCreateRSA2048 = false,
                IsEnabledCreateRSA3072 = false,
                IsEnabledCreateECCNist = false,
                IsEnabledCreateECCBrainpool = false,
                IsEnabledGAKP = false,
                IsEnabledDeleteKey = false,
            };
            if (myContainer.Length > 0)
            {
                // Uses found from the last slot only. Example: with three slots where only the
                // first matched, found is false after the loop and the row is added when
                // maintenance is on.
                if (!found && isEnabledWartung)
                {
                    certData3.IsEnabledSave = false;
                    certData3.IsEnabledRegistrieren = false;
                    certData3.IsEnabledDeregistrieren = false;
                    certData3.IsEnabledMarkDefault = false;
                    certData3.IsEnabledRenew = false;
                    certData3.IsEnabledGenerate = false;
                    certData3.IsEnabledRequest = false;
                    certData3.IsEnabledDelete = false;
                    certData3.IsEnabledCheck = false;
                    certData3.IsEnabledCreateRSA2048 = entryOptionFlags2.entryCreateRSA2048;
                    certData3.IsEnabledCreateRSA3072 = entryOptionFlags2.entryCreateRSA3072;
                    certData3.IsEnabledCreateECCNist = entryOptionFlags2.entryCreateECCNist;
                    certData3.IsEnabledCreateECCBrainpool = entryOptionFlags2.entryCreateECCBrainpool;
                    certData3.IsEnabledGAKP = entryOptionFlags2.entryGAKP;
                    certData3.IsEnabledDeleteKey = entryOptionFlags2.entryDeleteKey;
                    certsData.Add(certData3);
                }
            }
            if (Global.IFDClientIsReadable(myIfdClient))
            {
                statusMessage.Finished(I18NSupport.TranslateStatusWord(myIfdClient.SmartCardReaderError));
            }
        }
        else if (pinID == 6 && myContainer.Length > 0)
        {
            // Reached only when the reader or session check failed and pinID is 6. Any existing
            // row with HashCode 6 suppresses the placeholder.
            foreach (CertData certsDatum in certsData)
            {
                if (certsDatum.HashCode == pinID)
                {
                    found = true;
                    break;
                }
            }
            if (!found)
            {
                // This placeholder's HashCode is 0, so a later scan for pinID 6 does not find it.
                CertData certData3 = new();
                certData3.Rank = 2;
                certData3.RowColor = Colors.White;
                certData3.Subject = $"CardKeyID {pinID} does not exists in card.";
                certData3.IssuedBy = "";
                certData3.Expires = "";
                certData3.HashCode = 0;
                certData3.IconColor = Colors.Orange;
                certData3.IsEnabledImport = false;
                // Passing null enables every action except Check and Save on this placeholder row.
                SetCertDataOptions(certData3, null);
                certsData.Add(certData3);
            }
        }
    }

    /// <summary>
    /// CertCacheToCertDataTCOS3
    /// </summary>
    private void CertCacheToCertDataTCOS3()
    {
        // Row builder for TCOS 3 cards. It walks the container list, gives every matching
        // certificate row its options, and always starts the automatic import for qualifying
        // unmatched slots, whatever the reader type.
        StatusMessage statusMessage = null;
        bool found = false;
        ICardIfdClient myIfdClient = Global.MyIfdClient;
        if (Global.IFDClientIsReadable(myIfdClient) && SecureMessaging.SessionValid)
        {
            statusMessage = StatusMessage.GetInstance("CERTOPTIONS", pinID.ToStringS());
            EntryOptionFlags entryOptionFlags;
            // The loop runs over myContainer.Length and indexes MyCerts[i] and MyKeys[i], so both
            // must be at least as long as the container list.
            for (int i = 0; i < myContainer.Length; i++)
            {
                CertData certData = new()
                {
                    AID = MyKeys[i].aid,
                    FID = MyKeys[i].fid,
                    RNR = MyKeys[i].rnr,
                    IsEnabledSave = false,
                    IsEnabledRegistrieren = false,
                    IsEnabledDeregistrieren = false,
                    IsEnabledMarkDefault = false,
                    IsEnabledRenew = false,
                    IsEnabledGenerate = false,
                    IsEnabledRequest = false,
                    IsEnabledDelete = false,
                    IsEnabledDeleteKey = false,
                    IsEnabledCheck = false,
                    IsEnabledCreateRSA2048 = false,
                    IsEnabledCreateRSA3072 = false,
                    IsEnabledCreateECCNist = false,
                    IsEnabledCreateECCBrainpool = false,
                };

                CertCache c = MyCerts[i];
                found = false;
                // Both the encoded bytes and a parsed certificate are required before the AID
                // comparison.
                if (c.encodedCert is not null && c.MyCert is not null)
                {
                    // An expired certificate gets a red icon and an expiry note, but unlike the
                    // other builders its row color is left unset.
                    if (c.MyCert.NotAfter <= DateTimeOffset.Now)
                    {
                        statusMessage.AddTemplate(new StatusMessage(CP.CERT_EXPIRED));
                        certData.Icon = FontAwesomeIcons.Certificate;
                        certData.IconColor = Colors.Red;
                    }

                    // A matching AID makes a rank 1 row. Options are applied to it whether or not
                    // the certificate has expired.
                    if (c.AID == myContainer[i].AID)
                    {
                        found = true;
                        certData.Rank = 1;
                        certData.Subject = c.Subject;
                        certData.IssuedBy = c.Issuer;
                        certData.Expires = c.Expires;
                        SetCertDataOptions(certData, c);
                        certsData.Add(certData);
                    }
                }

                // Slots already shown, or without any certificate, add nothing more. Only
                // unmatched or unparsed certificates continue to the import check.
                if (found || c.encodedCert is null)
                {
                    continue;
                }

                if (
                (Global.CurrentSmartCard is SmartCard_CardOS52 && c.PrivateKeyRef.IsoKeyReference.SCopy(1, 1) == "02")
                || (Global.CurrentSmartCard is SmartCard_TCOS_G1Signature_3_0 && c.PrivateKeyRef.IsoKeyReference == "0101")
                || (Global.CurrentSmartCard is SmartCard_CardOSV53 && c.PrivateKeyRef.IsoKeyReference.SCopy(1, 1) == "02")
                || (Global.CurrentSmartCard is SmartCard_CardOSV52 && c.PrivateKeyRef.IsoKeyReference.SCopy(1, 1) == "02")
                || (Global.CurrentSmartCard is SmartCard_idOnDemand)
                )
                {
                    // The import row is numbered by position (i + 1) and names the container's
                    // AID_Value. Example: slot 0 reads "container 1".
                    certData.Rank = 7;
                    certData.Subject =
                        "Certificate import for container " + (i + 1) + " (AID_Value=" +
                        myContainer[i].AID_Value + ") available";
                    certData.IssuedBy = CP.TRUSTED_TSE_TCOS3_KEY_AVAILABLE_CERT_MISSED;
                    certData.IsEnabledImport = c.HasImported && this.isEnabledWartung;
                    certData.IsEnabledDeleteKey = c.HasPrivateKey && c.HasPublicKey && this.isEnabledWartung;
                    certData.Expires = "";
                    certData.HashCode = c.HashCode;
                    certData.IconColor = Colors.Red;
                    SetCertDataOptions(certData, c);
                    certsData.Add(certData);

                    Debug.WriteLine("CertCacheToCertDataTCOS3 -> Calling import for missing entry. {0}", c.Subject);
                    // The automatic import starts for every qualifying slot, regardless of the
                    // current reader.
                    ImportMissedCertificateAsync(c); // AutoImport
                }
            }

            // Without maintenance the GAKP and delete options stay at their default false, because
            // they are only ORed while isEnabledWartung is set.
            entryOptionFlags = default;
            foreach (CertCache myCert in MyCerts)
            {
                entryOptionFlags.entryCreateRSA2048 |= myCert.CreateRSA2048;
                entryOptionFlags.entryCreateRSA3072 |= myCert.CreateRSA3072;
                entryOptionFlags.entryCreateECCNist |= myCert.CreateECCNist;
                entryOptionFlags.entryCreateECCBrainpool |= myCert.CreateECCBrainpool;
                if (isEnabledWartung)
                {
                    entryOptionFlags.entryGAKP |= myCert.HasGAKP.GetValueOrDefault() && !myCert.EntryExists;
                    entryOptionFlags.entryDeleteKey |= !myCert.EntryExists;
                }
            }

            // The "Erzeugen" row for TCOS 3 has a red icon and HashCode 0. It is only added in the
            // branch below.
            CertData certData2 = new()
            {
                Id = CP.AUTO_GENERATED,
                Subject = "Erzeugen",
                IssuedBy = "Automatisch erzeugen",
                Expires = "",
                Rank = 3,
                Icon = FontAwesomeIcons.Key,
                HashCode = 0,
                RowColor = Colors.White,
                IconColor = Colors.Red,
                IsEnabledSave = false,
                IsEnabledRegistrieren = false,
                IsEnabledDeregistrieren = false,
                IsEnabledMarkDefault = false,
                IsEnabledRenew = false,
                IsEnabledGenerate = false,
                IsEnabledRequest = false,
                IsEnabledDelete = false,
                IsEnabledCheck = false,
                IsEnabledCreateRSA2048 = false,
                IsEnabledCreateRSA3072 = false,
                IsEnabledCreateECCNist = false,
                IsEnabledCreateECCBrainpool = false,
                IsEnabledGAKP = false,
                IsEnabledDeleteKey = false,
            };
            // As in the TCOS 4 builder, found here reflects only the last container slot.
            if (myContainer.Length > 0 && !found && isEnabledWartung)
            {
                certData2.IsEnabledSave = false;
                certData2.IsEnabledRegistrieren = false;
                certData2.IsEnabledDeregistrieren = false;
                certData2.IsEnabledMarkDefault = false;
                certData2.IsEnabledRenew = false;
                certData2.IsEnabledGenerate = false;
                certData2.IsEnabledRequest = false;
                certData2.IsEnabledDelete = false;
                certData2.IsEnabledCheck = false;
                certData2.IsEnabledCreateRSA2048 = entryOptionFlags.entryCreateRSA2048;
                certData2.IsEnabledCreateRSA3072 = entryOptionFlags.entryCreateRSA3072;
                certData2.IsEnabledCreateECCNist = entryOptionFlags.entryCreateECCNist;
                certData2.IsEnabledCreateECCBrainpool = entryOptionFlags.entryCreateECCBrainpool;
                certData2.IsEnabledGAKP = entryOptionFlags.entryGAKP;
                certData2.IsEnabledDeleteKey = entryOptionFlags.entryDeleteKey;
                certsData.Add(certData2);
            }

            if (Global.IFDClientIsReadable(myIfdClient))
            {
                statusMessage.Finished(I18NSupport.TranslateStatusWord(myIfdClient.SmartCardReaderError));
            }
        }
        else if (pinID == 6 && myContainer.Length > 0)
        {
            // Same pinID 6 fallback as in the TCOS 4 builder, used when the reader or session
            // check fails.
            found = false;
            foreach (CertData certsDatum in certsData)
            {
                if (certsDatum.HashCode == pinID)
                {
                    found = true;
                    break;
                }
            }

            if (!found)
            {
                CertData certData = new()
                {
                    Rank = 2,
                    Subject = $"CardKeyID {pinID} does not exists in card.",
                    IssuedBy = "",
                    Expires = "",
                    HashCode = 0,
                    IconColor = Colors.Orange,
                    IsEnabledImport = false,
                    RowColor = Colors.White
                };
                // Null options enable every action except Check and Save, and set KeyType to
                // AUTO_GENERATED.
                SetCertDataOptions(certData, null);
                certsData.Add(certData);
            }
        }
    }

    /// <summary>
    /// Sets the action flags of a row from its certificate cache. Call it after Rank is set,
    /// because Check and Save depend on it. IsEnabledImport and IsEnabledShowCert are never changed
    /// here.
    /// </summary>
    private void SetCertDataOptions(CertData certData, CertCache c)
    {
        // A null cache marks a placeholder row.
        if (c is not null)
        {
            certData.KeyType = c.Type;
            // Check is offered for ranks 1, 2 and 4, and not for import rows of rank 7.
            certData.IsEnabledCheck = certData.Rank < 7;
            // Save is offered for every rank except 2. Rank 2 rows get it only when the cache
            // holds a private key.
            certData.IsEnabledSave = certData.Rank != 2 || c.HasPrivateKey;
            certData.IsEnabledRegistrieren = false;
            certData.IsEnabledDeregistrieren = false;
            certData.IsEnabledMarkDefault = false;
            certData.IsEnabledRenew = false;
            // Generate is offered only when the cache has no key usage recorded.
            certData.IsEnabledGenerate = c.KeyUsage is null;
            certData.IsEnabledRequest = false;
            certData.IsEnabledDelete = false;
            certData.IsEnabledCreateRSA2048 = c.CreateRSA2048;
            certData.IsEnabledCreateRSA3072 = c.CreateRSA3072;
            certData.IsEnabledCreateECCNist = c.CreateECCNist;
            certData.IsEnabledCreateECCBrainpool = c.CreateECCBrainpool;
            certData.IsEnabledGAKP = c.HasGAKP.GetValueOrDefault() && !c.EntryExists;
            // Key delete requires no existing entry and maintenance mode on.
            certData.IsEnabledDeleteKey = !c.EntryExists && isEnabledWartung;
        }
        else
        {
            // The placeholder path turns on every action except Check and Save.
            certData.KeyType = CP.AUTO_GENERATED;
            certData.IsEnabledCheck = false;
            certData.IsEnabledSave = false;
            certData.IsEnabledRegistrieren = true;
            certData.IsEnabledDeregistrieren = true;
            certData.IsEnabledMarkDefault = true;
            certData.IsEnabledRenew = true;
            certData.IsEnabledGenerate = true;
            certData.IsEnabledRequest = true;
            certData.IsEnabledDelete = true;
            certData.IsEnabledCreateRSA2048 = true;
            certData.IsEnabledCreateRSA3072 = true;
            certData.IsEnabledCreateECCNist = true;
            certData.IsEnabledCreateECCBrainpool = true;
            certData.IsEnabledGAKP = true;
            certData.IsEnabledDeleteKey = true;
        }
    }

    /// <summary>
    /// One bindable row of the certificate list. Every property with a backing field raises
    /// PropertyChanged on each set, even when the value is unchanged.
    /// </summary>
    public class CertData : INotifyPropertyChanged
    {
        private string id;
        private int rank;
        private int hashCode;
        private string icon;
        private string subject;
        private string issuedBy;
        private string expires;
        private string aid;
        private string fid;
        private string rnr;
        private bool isEnabledRegistrieren;
        private bool isEnabledDeregistrieren;
        private bool isEnabledMarkDefault;
        private bool isEnabledCheck;
        private bool isEnabledSave;
        private bool isEnabledRenew;
        private bool isEnabledGenerate;
        private bool isEnabledRequest;
        private bool isEnabledDelete;
        private bool isEnabledCreateRSA2048;
        private bool isEnabledCreateRSA3072;
        private bool isEnabledCreateECCNist;
        private bool isEnabledCreateECCBrainpool;
        private bool isEnabledGAKP;
        private bool isEnabledDeleteKey;
        private bool isEnabledShowCert;
        private bool isEnabledImport;
        private string keyType;

        public string Id
        {
            get => id;
            set { id = value; OnPropertyChanged(); }
        }

        public int Rank
        {
            get => rank;
            set { rank = value; OnPropertyChanged(); }
        }

        public int HashCode
        {
            get => hashCode;
            set { hashCode = value; OnPropertyChanged(); }
        }

        public string Icon
        {
            get => icon;
            set { icon = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// An auto-property without a change event: setting it after the row is bound is not
        /// announced to the view.
        /// </summary>
        public Color IconColor { get; set; }

        public string Subject
        {
            get => subject;
            set { subject = value; OnPropertyChanged(); }
        }

        public string IssuedBy
        {
            get => issuedBy;
            set { issuedBy = value; OnPropertyChanged(); }
        }

        public string Expires
        {
            get => expires;
            set { expires = value; OnPropertyChanged(); }
        }

        public string AID
        {
            get => aid;
            set { aid = value; OnPropertyChanged(); }
        }

        public string FID
        {
            get => fid;
            set { fid = value; OnPropertyChanged(); }
        }

        public string RNR
        {
            get => rnr;
            set { rnr = value; OnPropertyChanged(); }
        }

        public bool IsEnabledRegistrieren
        {
            get => isEnabledRegistrieren;
            set { isEnabledRegistrieren = value; OnPropertyChanged(); }
        }

        public bool IsEnabledDeregistrieren
        {
            get => isEnabledDeregistrieren;
            set { isEnabledDeregistrieren = value; OnPropertyChanged(); }
        }

        public bool IsEnabledMarkDefault
        {
            get => isEnabledMarkDefault;
            set { isEnabledMarkDefault = value; OnPropertyChanged(); }
        }

        public bool IsEnabledCheck
        {
            get => isEnabledCheck;
            set { isEnabledCheck = value; OnPropertyChanged(); }
        }

        public bool IsEnabledSave
        {
            get => isEnabledSave;
            set { isEnabledSave = value; OnPropertyChanged(); }
        }

        public bool IsEnabledRenew
        {
            get => isEnabledRenew;
            set { isEnabledRenew = value; OnPropertyChanged(); }
        }

        public bool IsEnabledGenerate
        {
            get => isEnabledGenerate;
            set { isEnabledGenerate = value; OnPropertyChanged(); }
        }

        public bool IsEnabledRequest
        {
            get => isEnabledRequest;
            set { isEnabledRequest = value; OnPropertyChanged(); }
        }

        public bool IsEnabledDelete
        {
            get => isEnabledDelete;
            set { isEnabledDelete = value; OnPropertyChanged(); }
        }

        public bool IsEnabledCreateRSA2048
        {
            get => isEnabledCreateRSA2048;
            set { isEnabledCreateRSA2048 = value; OnPropertyChanged(); }
        }

        public bool IsEnabledCreateRSA3072
        {
            get => isEnabledCreateRSA3072;
            set { isEnabledCreateRSA3072 = value; OnPropertyChanged(); }
        }

        public bool IsEnabledCreateECCNist
        {
            get => isEnabledCreateECCNist;
            set { isEnabledCreateECCNist = value; OnPropertyChanged(); }
        }

        public bool IsEnabledCreateECCBrainpool
        {
            get => isEnabledCreateECCBrainpool;
            set { isEnabledCreateECCBrainpool = value; OnPropertyChanged(); }
        }

        public bool IsEnabledGAKP
        {
            get => isEnabledGAKP;
            set { isEnabledGAKP = value; OnPropertyChanged(); }
        }

        public bool IsEnabledDeleteKey
        {
            get => isEnabledDeleteKey;
            set { isEnabledDeleteKey = value; OnPropertyChanged(); }
        }

        public bool IsEnabledShowCert
        {
            get => isEnabledShowCert;
            set { isEnabledShowCert = value; OnPropertyChanged(); }
        }

        public bool IsEnabledImport
        {
            get => isEnabledImport;
            set { isEnabledImport = value; OnPropertyChanged(); }
        }

        public string KeyType
        {
            get => keyType;
            set { keyType = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Like IconColor, it raises no change event, so the builders set it before adding the row
        /// to the list.
        /// </summary>
        public Color RowColor { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Same pattern as the view model: CallerMemberName supplies the property name for each
        /// setter.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
