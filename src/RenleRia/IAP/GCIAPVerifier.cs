// gc-sdk//IAP.cs
using System;
using System.Collections;

namespace RenleRia.IAP
{
	
	/// <summary>
	/// The Verifier is a class that will allow you to validade, on our side, the
	/// purchase of any IAP that the player has done. It uses the IAP Receipt to make
	/// the validation.
	/// 
	/// Use the <code>ProductId</code> to tell the Verifier what IAP that player purchased.
	/// Use the <code>Receipt</code> to tell the receipt of player's purchase.
	/// Once you have provided the product id and the receipt, use the <code>execute</code>
	/// method to send them over to us for validation. If any error occur, for any reason,
	/// your program will be informed by the BaseApiRequestAction interface.
	/// </summary>
	public class GCIAPVerifier : ApiActions.Internal.GCBaseApiRequestAction
	{
		/// <summary>
		/// MISSING_RECEIPT
		/// This error code will be returned on the notify_missing_argument_listeners when the
		/// receipt is not filled by the time the execute method is invoked.
		/// You should check if the Receipt property is set before calling the execute method.
		/// </summary>
		public const int	MISSING_RECEIPT		= 1;

		/// <summary>
		/// Field names of the "verify" request object built in prep_action. The response's "verify"
		/// object is read back through CODE_KEY, STATUS_KEY and USE_COUNT_KEY.
		/// </summary>
		protected const string RECEIPT_KEY = "receipt";
		protected const string UUID_KEY = "uuid";
		protected const string TIMESTAMP_KEY = "timestamp";
		protected const string BUILD_KEY = "build";
		protected const string PRODUCT_KEY = "product_id";
		protected const string CODE_KEY = "code";
		protected const string VERIFY_KEY = "verify";
		protected const string STATUS_KEY = "status";
		protected const string STORE_PATH = "/store";
		protected const string USE_COUNT_KEY = "uses";

		/// <summary>
		/// The constructor hands these to the base action as its retry policy: up to 4 retries,
		/// with a wait of 5.0 between them.
		/// </summary>
		protected const double RETRY_WAIT_IAP = 5.0;
		protected const int MAX_RETRIES = 4;

		/// <summary>
		/// Error strings sent through base.sub_callback_failure. sub_callback_failure maps the base
		/// GCErrorCodes values onto these.
		/// </summary>
		protected const string ERROR_SERVER_UNREACHABLE = "42005";
		protected const string ERROR_MALFORMED_JSON = "42006";
		protected const string ERROR_POSSIBLE_FORGED = "42007";
		protected const string ERROR_SERVER = "42008";


		/// <summary>
		/// Set from the response's "uses" entry in sub_callback_success and 0 until then. A value
		/// that is not a parsable string also leaves it at 0, because int.TryParse writes 0 when it
		/// fails.
		/// </summary>
		protected int m_use_count;
		protected string m_receipt = string.Empty;
		/// <summary>
		/// Plain text of the last code sent, kept so sub_callback_success can compare it with the
		/// server's decrypted code.
		/// </summary>
		protected string m_code = string.Empty;
		protected string m_item_id = string.Empty;
		
		public GCIAPVerifier() : base()
		{
			// Replaces the base retry settings, so verification uses this class's own retry count
			// and wait.
			m_max_retries = MAX_RETRIES;
			m_retry_wait_time = RETRY_WAIT_IAP;
		}
		
		/// <summary>
		/// This property will tell the product id of the item that should be validated
		/// with this receipt.
		/// The same value will be sent to the iTunes/Google Play verifier to make sure both values
		/// match.
		/// This MUST be set before the execute method is invoked.
		/// </summary>
		public string ProductId
		{
			get
			{
				return m_item_id;
			}
			set
			{
				m_item_id = value;
			}
		}
		
		/// <summary>
		/// This property will tell the Verifier the receipt of the player's purchase.
		/// The receipt will be sent to the iTunes/Google Play servers for validation
		/// together with the product id.
		/// This MUST be set before the execute method is invoked.
		/// </summary>
		public string Receipt
		{
			get
			{
				return m_receipt;
			}
			set
			{
				m_receipt = value;
			}
		}

		/// <summary>
		/// The read-only property <code>UseCount</code> will return to you the use count
		/// of the IAP.
		/// Use counts are used by the IAP Validator to identify Consumables, Non-Consumables
		/// and Single Player games.
		///
		/// For Apple devices, use count will return 0 because there is no use control on
		/// the verification process.
		/// For Android, use count 0 identifies a Non-Consumable, 1 or higher identifies a
		/// Consumable.
		/// In single player games (Android only), use count 0 identifies a non-consumable,
		/// use count of 1 and higher identifies a consumable.
		/// </summary>
		public int UseCount {
			get {
				return m_use_count;
			}
		}

		// The 'code' is a validation we use to compare generated codes from the client and the server
		// to see if the response is not from our server
		// We use a RC4 encryptor to ensure fast encoding and replayablity 
		protected string generate_code()
		{
			// The code is the device identifier and the current epoch UTC timestamp joined by a
			// colon, as in "<device id>:<timestamp>". Each call overwrites m_code, so only the
			// most recent request can be matched.
			System.Text.StringBuilder builder = new System.Text.StringBuilder();
            builder.Append(UnityEngine.SystemInfo.deviceUniqueIdentifier);
            builder.Append(":" + Utility.DateTimeUtils.get_epoch_utc_timestamp());
			
			m_code = builder.ToString();
			// Only the encrypted form is put in the request. The plain form stays in m_code.
			return Crypto.gc_rc4_encrypt(Manager.Instance.EKey, builder.ToString());
		}
		
		protected override void prep_action ()
		{
			// We can't attempt to purchase with the missing receipt
			if(string.IsNullOrEmpty(m_receipt))
			{
				notify_missing_argument_listeners(MISSING_RECEIPT);
			}

			m_server_url += STORE_PATH;
			// The request body becomes { "verify": { receipt, uuid, timestamp, build, product_id,
			// code } }.
			Hashtable content = new Hashtable();
			content[RECEIPT_KEY]	= m_receipt;
			content[UUID_KEY]		= Manager.Instance.DeviceId;
			content[TIMESTAMP_KEY]	= Utility.DateTimeUtils.get_epoch_utc_timestamp();
			content[BUILD_KEY]		= RenleRia.Utility.SystemInfoUtils.GameVersion;
			content[PRODUCT_KEY]	= m_item_id;
			// generate_code also records m_code, so this entry must be built before the response
			// arrives for the comparison in sub_callback_success to work.
			content[CODE_KEY]		= generate_code();

			// Our request
			m_body.Add(VERIFY_KEY, content);
		}
		
		protected override void sub_callback_success (object data, Net.GCHttpCall response)
		{
			// Each check below rejects the response as malformed JSON. The root must be a
			// Hashtable holding a "verify" Hashtable, and that table must contain both "code" and
			// "status".
			Hashtable content = data as Hashtable;
			if(content == null)
			{
				sub_callback_failure(ERROR_MALFORMED_JSON, response);
				return;
			}
			
			if(!content.ContainsKey(VERIFY_KEY))
			{
				sub_callback_failure(ERROR_MALFORMED_JSON, response);
				return;
			}
			
			content = content[VERIFY_KEY] as Hashtable;
			
			if(content == null)
			{
				sub_callback_failure(ERROR_MALFORMED_JSON, response);
				return;
			}

			if(!content.ContainsKey(CODE_KEY))
			{
				base.sub_callback_failure(ERROR_MALFORMED_JSON, response);
				return;
			}

			if(!content.ContainsKey(STATUS_KEY))
			{
				base.sub_callback_failure(ERROR_MALFORMED_JSON, response);
				return;
			}
			
			// Check if the codes match
			string server_code = Crypto.gc_rc4_decrypt(Manager.Instance.EKey, (string)content[CODE_KEY]);
			// The server returns the same code encrypted with the same key. Decrypting it and
			// comparing with m_code ties the response to this request, and a mismatch is reported
			// as a possible forged response.
			if(m_code != server_code)
			{
				base.sub_callback_failure(ERROR_POSSIBLE_FORGED, response);
				return;
			}
			
			// "uses" is optional. Without it, m_use_count keeps its current value.
			if(content.ContainsKey(USE_COUNT_KEY))
			{
				int.TryParse(content[USE_COUNT_KEY] as string, out m_use_count);
			}
			
			// On success only the "status" value goes to the base class. Callers read the use
			// count through UseCount.
			base.sub_callback_success(content[STATUS_KEY], response);
		}
		
		protected override void sub_callback_failure (object error, Net.GCHttpCall response)
		{
			// try figure out if it is an error we know.
			if(error is Errors.GCErrorCodes)
			{
				// Known GCErrorCodes values are translated to this class's string codes; for
				// example, ServerTimeoutUnreachable becomes "42005". Any other enum value falls
				// through to the checks below.
				switch((Errors.GCErrorCodes)error)
				{
				case Errors.GCErrorCodes.MalformedJSON:
					base.sub_callback_failure(ERROR_MALFORMED_JSON, response);
					return;
				case Errors.GCErrorCodes.ServerTimeoutUnreachable:
					base.sub_callback_failure(ERROR_SERVER_UNREACHABLE, response);
					return;
				case Errors.GCErrorCodes.PossibleForgedResponse:
					base.sub_callback_failure(ERROR_POSSIBLE_FORGED, response);
					return;
				case Errors.GCErrorCodes.UknownServerError:
					base.sub_callback_failure(ERROR_SERVER, response);
					return;
				}
			}
			
			// it is unknow to us, pass it as it is but convert it to a proper string
			if(!(error is string))
			{
				// Anything other than a string, including an unmapped GCErrorCodes value or null,
				// is reported as malformed JSON.
				base.sub_callback_failure(ERROR_MALFORMED_JSON, response);
				return;
			}
			
			try {
				// Only strings that parse as an Int32 are passed on unchanged, and the converted
				// number itself is discarded. For example, "42008" passes through, while "timeout"
				// throws and becomes "42006".
				Convert.ToInt32(error);
				
				base.sub_callback_failure(error, response);
			} catch (Exception) {
				base.sub_callback_failure(ERROR_MALFORMED_JSON, response);
			}
		}
	}
}
