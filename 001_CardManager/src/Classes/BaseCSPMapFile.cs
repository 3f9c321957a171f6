/*
 * Turns the CSP container list passed in by the caller into view-model rows. The constructor only
 * stores the card, the version and the containers. LoadData wraps each container, together with
 * the card, in a BaseCSPViewModel.ContainerData and puts the results in ContainerData.
 */
using libSmartCard;
using libSmartCard.Utility;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using CardManager.ViewModels;

namespace CardManager.Classes
{
    public class BaseCSPMapFile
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
        /// Must be non-null before LoadData, which iterates it directly. An empty array gives an
        /// empty list.
        /// </summary>
        private ContainerInfo[] _myContainer;
        public ContainerInfo[] MyContainer
        {
            get { return _myContainer; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _myContainer = value;
            }
        }

        /// <summary>
        /// Null until LoadData runs. Each row pairs the stored card with one container.
        /// </summary>
        private List<BaseCSPViewModel.ContainerData> _myData;
        public List<BaseCSPViewModel.ContainerData> ContainerData
        {
            get { return _myData; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _myData = value;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public BaseCSPMapFile(SmartCard myCard, VersionInformation myVersion, ContainerInfo[] myContainer)
        {
            this._myCard = myCard;
            this._myVersion = myVersion;
            this._myContainer = myContainer;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void LoadData()
        {
            Debug.WriteLine("");
            // A new list on each call, so an earlier load never leaves rows behind. Code that
            // still holds the old list keeps the old rows.
            _myData = new List<BaseCSPViewModel.ContainerData>();
            foreach (ContainerInfo myInfo in _myContainer)
            {
                _myData.Add(new BaseCSPViewModel.ContainerData(_myCard, myInfo));
            }
        }
    }
}
