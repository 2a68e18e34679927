using System;
using System.IO;
using System.Text;

namespace RenleRia.Net
{
    ///
    /// \class GCBuffer
    /// 
    public class GCBuffer
    {
        // the buffer itself
        private MemoryStream m_buffer = new MemoryStream();
        /// <summary>
        /// CR LF line terminator.
        /// </summary>
        private byte[] EOL = new byte[] {0x0d, 0x0a};
        /// <summary>
        /// Reads begin at this offset; append_bytes writes at the end and never moves it.
        /// </summary>
        private long m_read_pos = 0L;
        
        //*********************************************************************
        /// 
        /// \brief Constructor
        public GCBuffer() {}
        
        //*********************************************************************
        /// 
        /// \brief Total length of the buffer
        public long Length
        {
            get
            {
                return m_buffer.Length;
            }
        }
        
        //*********************************************************************
        /// 
        /// \brief Appends the buffer to the end of the memory stream
        /// Take the buffer and appends it to the current memory stream.
        public void append_bytes(byte[] buffer, int offset, int length)
        {

            m_buffer.Seek(0, SeekOrigin.End);
            m_buffer.Write(buffer, offset, length);
        }

        //*********************************************************************
        /// 
        /// \brief read a line across the read pointer.
        /// Reads a line from the buffer. The buffer read-pointer is moved 
        /// the \newline characters. If no terminating \newline is found, then 
        /// nothing is returned and the read-pointer is not modified.
        public string read_line()
        {
            try
            {
                m_buffer.Position = m_read_pos;
                long length = m_buffer.Length - m_buffer.Position;
                // ReadByte returns -1 at the end, and Convert.ToByte throws on that; the catch
                // turns it into null, so an empty buffer yields null.
                byte ci = Convert.ToByte(m_buffer.ReadByte());
                
                // With fewer than two bytes left, a lone CR or LF cannot be a full terminator.
                if (length < 2)
                {
                    if (ci == EOL[0] || ci == EOL[1])
                        return null;
                }
                
                m_buffer.Position--; 
                long end = m_read_pos;
                bool found = false;
                
                // The scan stops one byte before the end, so a CR that is the last byte waits for
                // more data. When CR is not followed by LF, the position and end step back so the
                // following byte is checked again.
                for (; end < m_buffer.Length - 1; end++)
                {
                    ci = Convert.ToByte(m_buffer.ReadByte());
                    if (ci == EOL[0])
                    {
                        end++;
                        ci = Convert.ToByte(m_buffer.ReadByte());
                        if (ci == EOL[1])
                        {
                            end++;
                            found = true;
                            break;
                        }
                        else
                        {
                            m_buffer.Position--;
                            end--;
                        }
                    }
                }

                if (found == false)
                    return null;
                
                // end points just past the LF, so the line is everything from the read pointer up
                // to the CR. For example, "ab\r\n" read from 0 gives end=4 and 2 bytes.
                byte[] b = new byte[end - m_read_pos - 2];
                m_buffer.Position = m_read_pos;
                m_buffer.Read(b, 0, (int)(end - m_read_pos - 2));
                m_buffer.Position = end;
                // The read pointer moves only after a full line is found; partial lines leave it
                // untouched.
                m_read_pos = end;
                
                return Encoding.ASCII.GetString(b);
            }
            catch (Exception)
            {
                return null;
            }
        }

        //*********************************************************************
        /// 
        /// \brief read a block across the read pointer.
        /// Read a block of bytes from the buffer. The read-pointer is advanced
        /// by the length passed in. Returns the number of bytes read.
        public int read_block(byte[] buffer, int offset, int length)
        {
            m_buffer.Position = m_read_pos;
            // Returns fewer bytes than requested when less data is buffered, and the pointer moves
            // only by the amount actually read.
            int bytes_read = m_buffer.Read(buffer, offset, length);
            m_read_pos = m_buffer.Position;
            return bytes_read;
        }
    }

}
