using System.Runtime.CompilerServices;
namespace libPCSC.pcscRemote
{
    /// <summary>
    /// remote Writer Class - this is the code that takes a response to the command that was 
    /// retrieved by remoteReader and sends it back to the remote Host. 
    /// </summary>
    public class remoteWriter
    {
        public string ProviderQueue;
        private int id;
        public remoteConfiguration myConfig;
        private bool connected;

        /// <summary>
        /// Stores the ID given here; nothing here sets connected, so it reads false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public remoteWriter(remoteConfiguration r, int ID)
        {
            myConfig = r;
            id = ID;
        }

        public int ID
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return id; }
        }
        public bool Connected
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return connected; }
        }

    }
}
