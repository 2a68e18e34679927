/*
 * An exception that carries a string error code and domain beside its message; the message-only
 * constructor leaves both as empty strings.
 */
using System;

namespace RenleRia.Net
{
	public class GCHttpException : Exception
	{
		private string m_code = String.Empty;
		private string m_domain = String.Empty;

		public GCHttpException(string message) : base(message) {}
		public GCHttpException(string code, string domain, string message = null) : base(message)
		{
			this.m_domain = domain;
			this.m_code = code;
		}

		public String Code {
			get { return m_code; }
		}

		public String Domain {
			get { return m_domain; }
		}

		/// <summary>
		/// Shows code and domain only; the message is left out.
		/// </summary>
		public override string ToString()
		{
			return String.Format("[GCHttpException: Code={0}, Domain={1}]", Code, Domain);
		}
	}

}
