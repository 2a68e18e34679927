using System;
using System.Collections.Generic;

namespace RenleRia.Net
{
    //*********************************************************************
    /// 
    /// \class HttpBase
    /// \brief Base Http Request or Response.
    /// 
    /// This class has the basic fundamental parts of a Http Response
    /// class, and can be inherited to extend on the functionality,
    /// or be inherited to create a derived Http Request class.
    public class HttpBase
    {
        protected static byte[] m_eol = new byte[]{0x0d, 0x0a};
        
        protected HttpMethods m_method;
        protected HttpVersions m_version = HttpVersions.HttpV11;
        protected Dictionary<string,List<string>> m_headers = new Dictionary<string,List<string>>();
        protected byte[] m_body;
        protected Uri m_uri;
        
        private static readonly Dictionary<HttpVersions, string> VERSIONS_TO_STRING = 
            new Dictionary<HttpVersions, string> {
            {HttpVersions.HttpV09, "HTTP/0.9"},
            {HttpVersions.HttpV10, "HTTP/1.0"},
            {HttpVersions.HttpV11, "HTTP/1.1"}
         };
        
        //*********************************************************************
        /// 
        /// \brief Constructor
        public HttpBase() {}
        
        //*********************************************************************
        /// 
        /// \brief Retrieve the string associated with the method
        /// 
        /// This is just a placeholder routine to make it a bit easier to convert
        /// the string between the enumeration and a string.
        /// 
        /// Example:
        /// 
        /// string action;
        /// 
        /// action = HttpBase.get_method_str(HttpMethods.GET);
        /// Debug.Log(action);
        ///
        /// \param method The enumeration type
        static public string get_method_str(HttpMethods method)
        {
            // Returns the enum member's name, such as "GET".
            return Enum.GetName(typeof(HttpMethods), method);
        }

        /// 
        /// \brief Retrieve the string associated with the http version
        /// 
        /// Example:
        /// 
        /// string version;
        /// 
        /// version = HttpBase.get_http_version(HttpVersions.HttpV11);
        /// Debug.Log(version);
        ///
        /// \param version The enumeration type
        static public string get_http_version(HttpVersions version)
        {
            
            // Throws for a version missing from the table.
            return VERSIONS_TO_STRING[version];
        }
        
        // Data accessor for the body.
        public byte[] Data
        {
            get { 
                return m_body;
            }
            set {
                m_body = value;
            }
        }
        
        // Method access
        public HttpMethods Method
        {
            get 
            {
                return m_method;
            }
            set
            { 
                m_method = value;
            }
        }
        
        // HttpVersion of this request
        public HttpVersions ProtocolVerion
        {
            get 
            {
                return m_version; 
            }
            set
            {
                m_version = value;
            }
        }
        
        // The URI of the call
        public string Uri
        {
            get
            {
                // Throws if no Uri has been set yet.
                return m_uri.ToString();
            }
            set
            {
                // The Uri constructor throws on a string that is not a valid absolute URI.
                m_uri = new Uri(value);
            }
        }
        
        //*********************************************************************
        /// 
        /// \brief Add a header to header dictionary.
        /// This method quickly adds a header to the header dictionary.
        /// There is no concern about the addition of the header as to whether
        /// it exists or not.  This is especially useful on the Http Response
        /// class because many headers may exist with the same header string.
        ///
        /// \param hkey The header key
        ///
        /// \param hvalue The header value (cannot be null or empty)
        public void add_header(string hkey, string hvalue)
        {
            // Keys are lowercased and trimmed, so "Content-Type" and " content-type " share one
            // list. Null keys or values throw.
            hkey = hkey.ToLower().Trim();
            hvalue = hvalue.Trim();
            
            if (m_headers.ContainsKey(hkey) == false)
                m_headers[hkey] = new List<string>();
            
            m_headers[hkey].Add(hvalue);
        }

        /// 
        /// \brief Fetches the first header in a list of headers.
        /// There may be a time when a single header may have multiple values
        /// inside the header.  This method fetches only the first header that
        /// matches in a list of headers.  Use `get_headers` to get all headers
        /// in the list.
        ///
        /// \param hkey The header key in which to get the value from
        ///
        /// \return string If found, otherwise returns an empty string
        public string get_header(string hkey)
        {
            // The key is not normalized here, so callers must pass a lowercase, trimmed key.
            // A key with an empty list, which get_headers can create, counts as absent.
            if (m_headers.ContainsKey(hkey) == false || m_headers[hkey].Count == 0)
                return string.Empty;
            
            return m_headers[hkey][0];
        }

        /// 
        /// \brief Fetches the list of headers as a list<string>
        /// There may be a time that a header has multiple values, then the
        /// fetching process would be dependent on the list returned.
        ///
        /// The results can never be null, because as a feature, if the key
        /// isn't in the dictionary of lists, the
        /// hkey will be added and returned as an empty list.
        ///
        /// The hkey key is used as given.  To avoid collissions
        /// and duplicate headers, the headers should only be added through the
        /// add_header, as it lowers and trims the key.
        public List<string> get_headers(string hkey)
        {
            if (m_headers.ContainsKey(hkey) == false)
                m_headers[hkey] = new List<string>();
            
            return m_headers[hkey];
        }

        //*********************************************************************
        /// 
        /// \brief Set the value of a header
        /// There are quite a few headers that cannot (and should not) have
        /// multiple entries in the headers.  This method allows an override
        /// to clear the headers of the specific hkey and then performs an
        /// add_header routine in a single method call.  The hkey key is converted
        /// to lower and trimmed before continuation of regular work.
        ///
        /// \param hkey The header key in which to hold the value
        ///
        /// \param hvalue The value to contain in the header
        ///
        /// \sa add_header
        public void set_header(string hkey, string hvalue)
        {
            hkey = hkey.ToLower().Trim();
            hvalue = hvalue.Trim();
            
            if (m_headers.ContainsKey(hkey) == false)
                m_headers[hkey] = new List<string>();
            
            // Replaces all earlier values, leaving exactly one.
            m_headers[hkey].Clear();
            m_headers[hkey].Add(hvalue);
        }
    }

}
