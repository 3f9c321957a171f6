/*
 * Shows the card's Base CSP 4 containers as view-model rows, and handles deleting a container or
 * changing its associated key. LoadData wraps each stored container with the card. Delete first
 * asks HelperClass whether the container may go; if so, it deletes it, reads the containers from
 * the card again and reloads the rows, and shows a success or refusal popup. ChangeAssociatedKey
 * only opens a confirmation popup whose actions name the container and the tag.
 */
using libSmartCard;
using libSmartCard.Utility;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Text;
using CardManager.ViewModels;

namespace CardManager.Classes
{
    public class BaseCSP4TSECFileView
    {
        private SmartCard _myCard;
        public SmartCard MyCard
        {
            get { return _myCard; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _myCard = value;
            }
        }

        private VersionInformation _myVersion;
        public VersionInformation MyVersion
        {
            get { return _myVersion; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _myVersion = value;
            }
        }

        /// <summary>
        /// Replaced by a fresh read from the card after each deletion, so an index passed to Delete
        /// refers to the list as it was last loaded.
        /// </summary>
        private MiniDriverContainerInfo[] _myContainer;
        public MiniDriverContainerInfo[] MyContainer
        {
            get { return _myContainer; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _myContainer = value;
            }
        }

        private List<BaseCSP4ViewModel.ContainerData> _myData;
        public List<BaseCSP4ViewModel.ContainerData> ContainerData
        {
            get { return _myData; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _myData = value;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public BaseCSP4TSECFileView(SmartCard myCard, VersionInformation myVersion, MiniDriverContainerInfo[] myContainer)
        {
            this._myCard = myCard;
            this._myVersion = myVersion;
            this._myContainer = myContainer;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void LoadData()
        {
            Debug.WriteLine("");
            // Replaced on each call, so reloading after a deletion drops the deleted container's
            // row. An empty container array gives an empty list.
            _myData = new List<BaseCSP4ViewModel.ContainerData>();
            foreach (MiniDriverContainerInfo myInfo in _myContainer)
            {
                _myData.Add(new BaseCSP4ViewModel.ContainerData(_myCard, myInfo));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Delete(int index)
        {
            // The index must lie within MyContainer. Nothing here catches an error from the helper
            // calls or from the card.
            Debug.WriteLine("index: " + index);
            // Deletion goes ahead only when the helper's check on this container returns true.
            // Otherwise nothing on the card changes and the refusal popup is shown.
            if (CardManager.HelperClass.CheckAssociatedKeyReferenceRemoved(_myContainer, index))
            {
                CardManager.HelperClass.DeleteContainer(_myCard, _myContainer[index]);
                // The containers are read from the card again, so the list shows the deletion.
                _myContainer = _myCard.GetMiniDriverContainers();
                LoadData();
                CardManager.PopupContainer popupContainer = new CardManager.PopupContainer(
                    CardManager.Properties.Strings.str_Container + " " + CardManager.Properties.Strings.str_successfullyDeleted
                );
                Global.Instance.CurrentPageActivityIndicator.ShowActivityIndicator(popupContainer);
            }
            else
            {
                // The popup text uses <br/> for line breaks, like the other popup texts here.
                string text = CardManager.Properties.Strings.str_TheSpecifiedKeyReferenced + "<br/><br/>";
                Debug.WriteLine(text);
                CardManager.PopupContainer popupContainer = new CardManager.PopupContainer(
                    CardManager.Properties.Strings.str_CannotDeleteContainer + ":",
                    Client.Instance.ActivePin.Active,
                    text
                );
                Global.Instance.CurrentPageActivityIndicator.ShowActivityIndicator(popupContainer);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ChangeAssociatedKey(string secretId, byte tag)
        {
            // Changes nothing on the card. The OK and back actions carry "CSP4TSECFileView_Back:"
            // plus the secret ID and the tag in decimal, separated by "::". For example, secret ID
            // "A1" and tag 3 give "CSP4TSECFileView_Back:A1::3".
            Debug.WriteLine($"secretId: {secretId}; tag: {tag}");
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.AppendLine($"Container ({secretId}) : {tag}<br/>");
            stringBuilder.AppendLine("do change Tag? <br/>");
            CardManager.PopupContainer popupContainer = new CardManager.PopupContainer(
                CardManager.Properties.Strings.str_NextBackup,
                Client.Instance.ActivePin.Active,
                new Tuple<string, string>(
                    CardManager.Properties.Strings.str_Loading,
                    $"CSP4TSECFileView_Back:{secretId}::{tag}"
                ),
                stringBuilder.ToString(),
                new Tuple<string, string>("OK", $"CSP4TSECFileView_Back:{secretId}::{tag}"),
                "CSP4TSECFileView_Cancel"
            );
            Global.Instance.CurrentPageActivityIndicator.ShowActivityIndicator(
                popupContainer,
                null, 
                false
            );
        }
    }
}
