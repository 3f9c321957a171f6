using System;
using System.Runtime.CompilerServices;



namespace libPCSC.pcscRemote
{
    #region remote_config
    /// <summary>
    /// Flags: CRAPDU (17) is CAPDU (16) combined with RAPDU (1).
    /// </summary>
    public enum LogState { NoLog = 0, RAPDU = 1, CAPDU = 16, CRAPDU = 17 };
    /// <summary>
    /// remoteConfiguration supplies configuration and user credentials for the remote connection.
    /// </summary>
    public class remoteConfiguration
    {
        #region file_fields
        // these fields act as the backing store for the corresponding properties.
        private Boolean useSSL = false;
        private string name;
        private string server;
        private string port;
        private string pageURL;
        private LogState defaultLevel;
        #endregion

        #region ro_properties

        public LogState DefaultLevel
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return defaultLevel; }
        }

        /// <summary>
        /// URI creates the base URI by combining all of the components provided at the constructor.
        /// </summary>
        public string uri
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get 
            {
                return String.Join("", useSSL ? "https://" : "http://", Server, ":", Port, PageURL); 
            }
        }

        /// <summary>
        /// Prefix just returns my forward (Cred) or charge path (accounts) just to make the decision
        /// tree easier in the request object.
        /// </summary>
        public string Prefix
        {
            // Always Cred; it is the path segment inserted before Reader/ in the watch URL.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return "Cred"; }
        }

        public string Name
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return name; }
        }
        public string Server
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return server; }
        }
        public string Port
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return port; }
        }
        public string PageURL
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return pageURL; }
        }
        public bool UseSSL
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return useSSL; }
        }

        #endregion
        #region constructors
        /// <summary>
        /// Values are stored as given without checks; Port is a string and goes into the URI
        /// unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public remoteConfiguration(string sName, 
                                string rServer, 
                                string rPort, 
                                string rURL, 
                                LogState defaultLog,
                                bool rUseSSL) 
        { 
            name = sName; 
            server = rServer; 
            port = rPort; 
            pageURL = rURL; 
            defaultLevel = defaultLog; 
            useSSL = rUseSSL; 
        }
        #endregion
    }
    #endregion    
}
