using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace TNC
{
    #region Message structure from TNC
    /// <summary>
    /// Each cb field gives the byte count of the text at the offset field that follows it; offsets
    /// locate strings packed after this header.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct TNC_NOTIFY_PACKET
    {
        public uint dwCategory;			// category ID
        public uint dwResType;			// user response type
        public uint dwFlag;			    // filter control flags
        public uint dwMessageId;	    // to be used for user response
        public uint cbMessageOwner;		// # of bytes of next member
        public uint dwMessageOwnerOffset; // name of message owner
        public uint cbWndMessage;		// # of bytes of next member
        public uint dwWndMessageOffset;	// name of window message
        public uint cbCompoName;		// # of bytes of next member
        public uint dwCompoNameOffset;	// name of the component application
        public uint cbMessage;			// # of bytes of next member
        public uint dwMessageOffset;	// message body
        public uint cbExtraXml;			// # of bytes of next member
        public uint dwExtraXmlOffset;	// TNC specific extra information in XML
    }

    public enum TNC_CATEGORY_ENUM : uint
    {
        TNC_CAT_SECURITY,                       // Security Category
        TNC_CAT_SERVICE,                        // Service Category
        TNC_CAT_GENERAL,                        // General Category
        TNC_CAT_AFFILIATE,                      // Affiliate Category
        TNC_CAT_AGREEMENT,                      // Agreement Category
        TNC_CAT_NUM
    };

    public enum TNC_RESPONSE_ENUM : uint
    {
        TNC_RESPONSE_OPEN,                      // Open Card request from TNC
        TNC_RESPONSE_ENROLL,                    // Enroll request from TNC
        TNC_RESPONSE_ACCEPT,                    // Accept request from TNC
        TNC_RESPONSE_DECLINE,                   // Decline request from TNC
        TNC_RESPONSE_NUM
    };

	/// <summary>
	/// Flags may be combined, e.g. IMMEDIATE | CRITICAL gives 0x9.
	/// </summary>
	[FlagsAttribute]
    public enum TNC_FLAG_ENUM
    {
        TNC_FLAG_IMMEDIATE = 0x00000001,            // needs response right away
        TNC_FLAG_STATIC = 0x00000002,               // shows needs response icon / reminder message
        TNC_FLAG_CLOSEWINDOW = 0x00000004,          // sets notify message to close window
        TNC_FLAG_CRITICAL = 0x00000008,             // Error message
	    TNC_FLAG_TRANSIENT = 0x00000010,		    // Do not remove prompts from TNC GUI after user reply
    };

    public enum TNC_RESPONSE_TYPE_ENUM : uint
    {
		/// <summary>
		/// NONE is 0, so OPEN is 1 here while TNC_RESPONSE_OPEN in the reply enum is 0; the two
		/// enums are not interchangeable.
		/// </summary>
		TNC_RESTYPE_NONE,
        TNC_RESTYPE_OPEN,                       // Open Card request from TNC
        TNC_RESTYPE_ENROLL,                     // Enroll request from TNC
        TNC_RESTYPE_ACCEPT_DECLINE,             // Accept/Decline request from TNC
        TNC_RESTYPE_NUM
    };
    #endregion

    #region Return value
    public enum TNC_RESULT_ENUM : uint
    {
        TNC_RESULT_OK,
        TNC_RESULT_INVALID_ARG,
        TNC_RESULT_NO_MEMORY,
        TNC_RESULT_NO_TNC,
        TNC_RESULT_OTHER_ERROR,
        TNC_RESULT_FAIL_REG_WNDMSG,             // WindMessage registration failed
        TNC_RESULT_FAIL_CHG_WM_FLTR,            // Change Windows Message filter failed
        TNC_RESULT_NOT_READY			        // TNC COm is not ready. Please wait
    }; 
    #endregion

    public class TosNcCom
    {
        /// <summary>
        /// Null until Init runs; SendMsg relies on the initialized flag to avoid using it before
        /// then.
        /// </summary>
        private TosNcComLib.TncSenderClass m_TNCSender;

        private string                     m_sRegisterWindowMsg;

        private bool                       m_bInitialized;

		private uint m_nCategory;
		
		private uint m_nRegisterWindowMessage;
	

		private uint	m_nResponseType;

        private string                     m_sComponentName;

        private string                     m_sMessageOwner;
		/// <summary>
		/// The setter can mark the object initialized without a sender, after which SendMsg would
		/// fail on the missing object.
		/// </summary>
		public bool Initialized { 
			get { return m_bInitialized; }  
			set { m_bInitialized = value; }
		}

		public TNC_CATEGORY_ENUM Category { 
			get { return (TNC_CATEGORY_ENUM)m_nCategory; } 
			set { m_nCategory = (uint)value; } 
		}

		public TNC_RESPONSE_TYPE_ENUM ResponseType { 
			get { return (TNC_RESPONSE_TYPE_ENUM)m_nResponseType; } 
			set { m_nResponseType = (uint)value; } 
		}

		public string ComponentName { 
			get { return m_sComponentName; }  
			set { m_sComponentName = value; }
		}

		public string MessageOwner { 
			get { return m_sMessageOwner; }  
			set { m_sMessageOwner = value; }
		}

		private static System.Diagnostics.TraceSource tsTracer = new System.Diagnostics.TraceSource("TNC.TosNcCom");


        public TosNcCom()
        {}

        public uint Init(string sComponentName,
						string sMessageOwner,
						string sRegisterWindowMsg)
        {
			UInt32 nGlobalResult = 0;

            try
            {
                // A second Init keeps the existing sender, names and reply message ID.
                if (!m_bInitialized)
                {
                    m_sRegisterWindowMsg = sRegisterWindowMsg;
                    m_nRegisterWindowMessage = 0;
                    m_sComponentName = sComponentName;
                    m_sMessageOwner = sMessageOwner;

                    // 1. instantiates the TNC send object
                    m_TNCSender = new TosNcComLib.TncSenderClass();

                    // 2. Set Response Window Message
					m_TNCSender.SetResponseWndMessage(sRegisterWindowMsg, 
                        (uint)sRegisterWindowMsg.Length,
                        ref m_nRegisterWindowMessage,
                        ref nGlobalResult);



                    // Initialization succeeds only when the messenger reports OK; any other code
                    // leaves the object uninitialized, so a later Init call retries.
                    m_bInitialized = (nGlobalResult == (uint)TNC_RESULT_ENUM.TNC_RESULT_OK);
                }
            }
            catch (Exception)
            {
            }
			// Returns 0 when registration failed or an exception was swallowed; callers should
			// treat 0 as no reply message to listen for. An initialized object returns its reply
			// message ID.
			return m_nRegisterWindowMessage;
        }


		public bool ProcessNotifyMessage(ref Message msg, out TNC_RESPONSE_ENUM nResponse, out uint nMessageID)
        {
			bool OK = false;

			nResponse = TNC_RESPONSE_ENUM.TNC_RESPONSE_OPEN;
			nMessageID = 0;

            try
            {
                // A message that is not the registered reply message is swallowed by the catch
                // below, so the method returns false with nResponse left at OPEN and nMessageID at
                // 0.
                if (msg.Msg != m_nRegisterWindowMessage)
                    throw new Exception("Unexpected message ID: " + msg.Msg.ToString());	
				// WParam carries the response code and LParam the message ID given to SendMsg;
				// both are narrowed through int so a negative handle value keeps its low 32 bits
				// instead of throwing.
				nResponse = (TNC_RESPONSE_ENUM)(uint)(int)msg.WParam;
				nMessageID = (uint)(int)msg.LParam;
				// Only an Open reply yields true; Enroll, Accept and Decline still fill the out
				// values but return false.
				OK = (nResponse == TNC_RESPONSE_ENUM.TNC_RESPONSE_OPEN);
            }
            catch (Exception)
            {
            }
            return OK;
        }

		public void SendMsg(TNC_FLAG_ENUM nFlags, uint nMsgID, string sMessage, string sExtraXML)
		{
			if (!m_bInitialized)
				throw new Exception("TNC.TosNcCom is not properly initialized!");

			UInt32 nGlobalResult = 0;

			// Availability is checked before every send, so a messenger that stops after Init is
			// reported as an exception here rather than by Send.
			m_TNCSender.IsAvailable(ref nGlobalResult);

			if (nGlobalResult != (uint)TNC_RESULT_ENUM.TNC_RESULT_OK)
				throw new Exception("TNC IsAvailable() failed with code: " + nGlobalResult.ToString());

			// Send the notification to TNC messenger
            m_TNCSender.Send(m_nCategory, m_nResponseType, (uint)nFlags,
                            nMsgID,
                            m_sMessageOwner,
                            (uint)m_sMessageOwner.Length,
                            m_sRegisterWindowMsg,
                            (uint)m_sRegisterWindowMsg.Length,
                            m_sComponentName,
                            (uint)m_sComponentName.Length,
                            sMessage,
                            (uint)sMessage.Length,
                            sExtraXML,
                            (uint)sExtraXML.Length,
                            ref nGlobalResult);	

			if (nGlobalResult != (uint)TNC_RESULT_ENUM.TNC_RESULT_OK)
				throw new Exception("TNC Send() failed with code: " + nGlobalResult.ToString());
		}
    }
}
