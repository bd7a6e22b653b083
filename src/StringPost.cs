using System;
using System.IO;
using System.Net;
using System.Text;
using System.Web;

namespace SolvaVo.Library.Web
{
    public class StringPost:IPost
    {
        private StringBuilder Buffer;
        private byte[] ByteBuffer;
        private Encoding TheEncoding;
        private bool ChangedSinceLastGetBytes = true;

        private bool _UseJSon;
        public int Length
        {
            get 
            {
                // Encodes lazily and caches the bytes; every mutation sets
                // ChangedSinceLastGetBytes so the cache is rebuilt. Length is the encoded byte
                // count, which can exceed the char count for multi-byte encodings.
                if (ChangedSinceLastGetBytes)
                {
                    ByteBuffer = TheEncoding.GetBytes(Buffer.ToString());
                    ChangedSinceLastGetBytes = false;
                    return ByteBuffer.Length;
                }
                else
                    return ByteBuffer.Length;
             }
        }

        public string RawString
        {
            get
            {
                return Buffer.ToString();
            }
        }

        public bool UseJSon
        {
            get
            {
                return _UseJSon;
            }
            set
            {
                // The prefix "jsondata={" is written into Buffer here, so switching modes after
                // items exist would mix separators; the check forces Clear() first. Setting false
                // on an empty buffer writes nothing.
                if (Buffer.Length > 0)
                    throw new InvalidOperationException("Cannot change this property when items already exist. Call Clear() first.");
                _UseJSon = value;
                if (value)
                {
                    Buffer.Append("jsondata={");
                    ChangedSinceLastGetBytes = true;
                }
            }
        }

        public StringPost(Encoding enc)
        {
            TheEncoding = enc;
            Buffer = new StringBuilder();
        }

        public StringPost(string encodingName)
        {
            TheEncoding = Encoding.GetEncoding(encodingName);
            Buffer = new StringBuilder();
        }

        public StringPost()
        {
            TheEncoding = Encoding.UTF8;
            Buffer = new StringBuilder();
        }

        public void AddItemRange(HtmlInputCollection inputs)
        {
            foreach (HtmlInput hi in inputs)
                AddItem(hi.Name, hi.Value, true);
        }

        public void AddItem(string name)
        {
            AddItem(name, null, false);
        }

        /// <summary>
        /// Add name & value
        /// </summary>
        /// <param name="input">input.Value </param>
        public void AddItem(HtmlInput input)
        {
            AddItem(input.Name, input.Value, true);
        }

        /// <summary>
        /// Add name & value
        /// </summary>
        /// <param name="sel">select element</param>
        /// <param name="selectedOption">index of the option whose value is added</param>
        public void AddItem(HtmlSelect sel, int selectedOption)
        {
            // Throws ArgumentOutOfRangeException when selectedOption is outside Options.
            AddItem(sel.Name, sel.Options[selectedOption].Value, true);
        }

        /// <summary>
        /// Add name & value
        /// </summary>
        /// <param name="radio">radio group</param>
        /// <param name="selectedIndex">index of the value to be added</param>
        public void AddItem(HtmlRadio radio, int selectedIndex)
        {
            AddItem(radio.Name, radio.Values[selectedIndex], true);
        }

        public void AddItem(string name, int value)
        {
            AddItem(name, value.ToString(), false);
        }

        /// <summary>
        /// Add name & value
        /// </summary>
        /// <param name="name">name</param>
        /// <param name="value">value</param>
        public void AddItem(string name, string value)
        {
            AddItem(name, value, true);
        }

        public void AddRawItems(string items)
        {
            // Appended verbatim with no separator, so the caller supplies any '&' or ',' needed.
            Buffer.Append(items);
            ChangedSinceLastGetBytes = true;
        }

        /// <summary>
        /// Add name & value
        /// </summary>
        /// <param name="name">name</param>
        /// <param name="value">value</param>
        /// <param name="useUrlEncode">Specifies if the value needs to be url-encoded</param>
        public void AddItem(string name, string value, bool useUrlEncode)
        {
            //ignore if name is null or empty
            if (name == null)
                return;
            if (name.Length == 0)
                return;

            ChangedSinceLastGetBytes = true;

            // In form mode the '&' goes before every item except the first, giving a=1&b=2 with no
            // leading or trailing separator.
            if (Buffer.Length > 0)
            {
                if (_UseJSon)
                {
                    // Right after "jsondata={" the last char is '{', so the first JSON item gets
                    // no comma; every later item is preceded by one. Example:
                    // jsondata={"a":"1","b":"2".
                    if (Buffer[Buffer.Length - 1] != '{')
                        Buffer.Append(','); /* use comma instead */
                }
                else
                    Buffer.Append('&'); /* always add the separator if there's already one item in the buffer, then added separator '&' */
            }

            if (_UseJSon)
            {
                Buffer.Append('"');
                Buffer.Append(name);
                Buffer.Append("\":");
            }
            else
            {
                Buffer.Append(name);
                Buffer.Append('=');
            }

            // A null value writes "name=" in form mode and "name":"" in JSON mode; it is never
            // url-encoded.
            if (value == null)
            {
                if (_UseJSon)
                    Buffer.Append("\"\"");
                return;
            }

            if (_UseJSon)
                Buffer.Append('"');

            // In JSON mode the value is url-encoded inside the quotes, but the name is never
            // encoded in either mode, so names must already be safe for the target format.
            if (useUrlEncode)
                Buffer.Append(HttpUtility.UrlEncode(value, TheEncoding));
            else
                Buffer.Append(value);

            if(_UseJSon)
                Buffer.Append('"');
        }

        /// <summary>
        /// Write the content of this object to HttpWebRequest
        /// </summary>
        /// <param name="req">HttpWebRequest object to be written to</param>
        public void WriteToRequestStream(HttpWebRequest req)
        {
            req.Method = "POST";
            req.ContentType = "application/x-www-form-urlencoded";

            if (_UseJSon)
            {
                // Closes the JSON object opened by UseJSon and appends a fixed "_" field. Because
                // this mutates Buffer, calling this method twice on the same instance appends the
                // suffix twice; call Clear() and set UseJSon again before reusing it.
                Buffer.Append("}&_=0.856358549557");
                ChangedSinceLastGetBytes = true;
            }

            //if the string hasn't been changed since GetTotalBytes, we could just use the converted bytes
            if (ChangedSinceLastGetBytes)
            {
                ByteBuffer = TheEncoding.GetBytes(Buffer.ToString());
                ChangedSinceLastGetBytes = false;

                req.ContentLength = ByteBuffer.Length;
                using (Stream stm = req.GetRequestStream())  //gets the request stream; closed by using
                    stm.Write(ByteBuffer, 0, ByteBuffer.Length); //write to the stream
            }
            else	//ChangedSinceLastGetBytes
            {
                req.ContentLength = ByteBuffer.Length;
                using (Stream stm = req.GetRequestStream())  //gets the request stream; closed by using
                    stm.Write(ByteBuffer, 0, ByteBuffer.Length); //write to the stream
            }
        }

        public void Clear()
        {
            // Clear keeps _UseJSon but also removes the "jsondata={" prefix, so in JSON mode
            // UseJSon must be set again before adding items or the output lacks the opening.
            Buffer.Length = 0;
            ChangedSinceLastGetBytes = true;
        }


    }
}
