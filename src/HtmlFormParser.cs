/*
 * Extracts the forms of an HTML page in two passes. First a character tokenizer splits the text
 * into tags, comments and text runs, and a stack of parsing states keeps only the form, select,
 * option, input and option-text tokens that sit in a valid place. Parse then walks that filtered
 * list and builds one HtmlForm per form, grouping radio inputs by name and collecting select
 * options with their text. Both tokenizers share the source array and reading position as instance
 * state, and the top of the stack decides whether the next token is read as script text or as
 * markup. Parse must run before the indexers or enumeration return forms, and each call replaces
 * the forms from the previous call.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace SolvaVo.Library.Web
{
    #region Struct - HtmlOption, HtmlSelect and HtmlForm definitions 
    /// <summary>
    /// Value comes from the option tag's value attribute, which is an empty string when absent;
    /// Text stays null when the option holds no text.
    /// </summary>
    public struct HtmlOption
    {
        public string Value;
        public string Text;

        public override string ToString()
        {
            return String.Format("{0}({1})", Text, Value);
        }

    }

    /// <summary>
    /// Name comes from the select tag's name attribute, and Options holds each closed option in
    /// document order.
    /// </summary>
    public struct HtmlSelect
    {
        public string Name;
        public List<HtmlOption> Options;

        public override string ToString()
        {
            return String.Format("{0}, {1} options", Name, Options.Count);
        }

    }

    /// <summary>
    /// Because this is a struct, copies share the same collection objects. Parse relies on this
    /// when it stores a form in its list and then clears InputElements on its local copy. A form
    /// looked up by an unknown name has every field null.
    /// </summary>
    public struct HtmlForm
    {
        public string Name;
        public string ID;
        public HtmlInputCollection InputElements;
        public List<HtmlRadio> RadioElements;
        public List<HtmlSelect> SelectElements;

        public override string ToString()
        {
            return String.Format("Name={0}, ID={1}", Name, ID);
        }
    }
    #endregion

    /// <summary>
    /// Provides an object which allows you to lex HTML content. It puts HtmlForm, which contains Name and 
    /// Values (name-value pairs) into the collection.
    /// </summary>
    /// <example>
    /// <![CDATA[
    /// HtmlFormParser parser = new HtmlFormParser();
    /// string content = "<html>...</html>";
    /// parser.Parse(ref content);
    /// ]]>
    /// </example>
    public class HtmlFormParser: IEnumerable<HtmlForm>
    {
        #region Declarations
        private enum ElementKind
        {
            HtmlStart,
            HtmlEnd,
            BodyStart,
            BodyEnd,
            ScriptStart,
            ScriptEnd,
            StyleStart,
            StyleEnd,
            FormStart,
            FormEnd,
            Input,
            UninterestingElement,
            Text,
            SelectStart,
            SelectEnd,
            OptionStart,
            OptionEnd,
            CommentStart,
            CommentEnd
        }

        /// <summary>
        /// IsInGarbage is pushed once at the bottom of the stack, and no parsing step pops it, so
        /// Peek always finds an entry.
        /// </summary>
        private enum ParsingState
        {
            IsInGarbage,
            IsInHTML,
            IsInBody,
            IsInForm,
            IsInScript,
            IsInStyle,
            IsInSelect,
            IsInOption
        }

        private class ParsingStateStack : Stack<ParsingState>
        {
            /// <summary>
            /// Pops every entry above the nearest occurrence of state, and then that entry, so a
            /// closing tag also closes anything left open inside it. For example, [Garbage, HTML,
            /// Body, Form, Select, Option] popped to Form leaves [Garbage, HTML, Body]. Returns
            /// false and changes nothing when state is absent.
            /// </summary>
            public bool PopToStateIfItExists(ParsingState state)
            {
                if (Contains(state))
                {
                    while (Peek() != state)
                        Pop();
                    Pop();
                    return true;
                }
                else
                    return false;
            }

            /// <summary>
            /// Searches the whole stack, not only the top, so a child state is accepted as long as
            /// its parent is open anywhere below.
            /// </summary>
            public bool PushIfTheStateExists(ParsingState stateToFind, ParsingState stateToPush)
            {
                if (Contains(stateToFind))
                {
                    Push(stateToPush);
                    return true;
                }
                return false;
            }
        }
        #endregion

        private ParsingStateStack TheParsingStateStack;
        /// <summary>
        /// Stays null until Parse runs, which is how the members below detect that no parse has
        /// happened yet.
        /// </summary>
        private HtmlForm[] _ParsedData;
        /// <summary>
        /// Zero-based. Throws when Parse has not run or when the index is past the last form.
        /// </summary>
        public HtmlForm this[int index]
        {
            get 
            {
                if (_ParsedData == null)
                    throw new ArgumentOutOfRangeException("index", "Parse() is yet to be invoked.");
                if (index > _ParsedData.Length - 1)
                    throw new ArgumentOutOfRangeException("index", "index should be 0 to " + (_ParsedData.Length - 1));

                return _ParsedData[index];
            }
        }

        /// <summary>
        /// Returns the first form whose name attribute equals formName exactly, with case counted.
        /// When nothing matches, it returns a default HtmlForm whose collections are null rather
        /// than throwing.
        /// </summary>
        public HtmlForm this[string formName]
        {
            get
            {
                if (_ParsedData == null)
                    throw new ArgumentOutOfRangeException("index", "Parse() is yet to be invoked.");

                foreach (HtmlForm frm in _ParsedData)
                    if (frm.Name == formName)
                        return frm;

                return new HtmlForm();
            }
        }

        /// <summary>
        /// Returns 0 before Parse, whereas the indexers throw in that case.
        /// </summary>
        public int FormCount
        {
            get 
            {
                if (_ParsedData == null)
                    return 0;
                return _ParsedData.Length;
            }
        }

		/// <summary>
		/// Parse must run first: while _ParsedData is null, enumeration throws on the first
		/// MoveNext, because the iterator body only runs then.
		/// </summary>
		public IEnumerator<HtmlForm> GetEnumerator()
		{
			foreach(HtmlForm hf in _ParsedData)
				yield return hf;
		}

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        #region Internal variables
        /// <summary>
        /// Both tokenizers share SourceText and ReadingPosition. Each call resumes at
        /// ReadingPosition and leaves it on the first character of the next token.
        /// </summary>
        char[] SourceText;
        int ReadingPosition;
        #endregion

        #region ctor
        /// <summary>
        /// Constructor
        /// </summary>
        public HtmlFormParser() { }

        private bool _TolerateStupidity;
        /// <summary>
        /// When true, a form is accepted even outside body or with no html element at all. A form
        /// with no end tag is still kept, and it ends at the next form start or at the end of the
        /// input. Parse reads the flag, so it must be set before Parse is called.
        /// </summary>
        public bool TolerateStupidity
        {
            get { return _TolerateStupidity; }
            set { _TolerateStupidity = value; }
        }

        public HtmlFormParser(ref string htmlToParse, bool tolerateStupidity)
        {
            // The flag is set before parsing because Parse reads it.
            _TolerateStupidity = tolerateStupidity;
            this.Parse(ref htmlToParse);
        }
        #endregion

        #region Element capturing methods
        /// <summary>
        /// Script content is read as one text run up to its closing tag; everything else is read as
        /// tags, comments and text.
        /// </summary>
        private string GetNextToken()
        {
            ParsingState state = TheParsingStateStack.Peek();
            switch(state)
            {
                case ParsingState.IsInScript:
                    return GetNextTokenStateScript();
                default:
                    return GetNextTokenStateElse();
            }
        }

        /// <summary>
        /// Returns the script text up to, but not including, the next "&lt;/" that lies outside
        /// quotes and block comments, and leaves ReadingPosition on that '&lt;'. For example,
        /// `a='&lt;/b&gt;';&lt;/script&gt;` returns `a='&lt;/b&gt;';`, because the first "&lt;/"
        /// lies inside single quotes. Returns null only when nothing is left to read, and an empty
        /// string when "&lt;/" comes first.
        /// </summary>
        private string GetNextTokenStateScript()
        {
            //useful for scripts
            int state = 0; //0 = not in any, 1 = in single quote, 2 = in element, 3 = in double quotes, 4 = started reading comment, 5 = is in comment, 6 = is in comment and the last char was *, 7 = is in line comment
            StringBuilder res = new StringBuilder();

            for (; ReadingPosition < this.SourceText.Length; ReadingPosition++)
            {
                switch (state)
                {
                    case 0:
                        if (SourceText[ReadingPosition] == '<')
                            state = 2;
                        else if (SourceText[ReadingPosition] == '\'')
                            state = 1;
                        else if (SourceText[ReadingPosition] == '"')
                            state = 3;
                        else if (SourceText[ReadingPosition] == '/')
                            state = 4;
                        res.Append(SourceText[ReadingPosition]);
                        break;
                    case 1:
                        if (SourceText[ReadingPosition] == '\'')
                            state = 0;
                        res.Append(SourceText[ReadingPosition]);
                        break;
                    case 2:
                        if (SourceText[ReadingPosition] == '/')
                        {
                            // Stepping back leaves ReadingPosition on the '<', because a return
                            // skips the loop's increment. Removing the '<' already appended lets
                            // the markup tokenizer read the whole end tag next.
                            ReadingPosition--;
                            if (res.Length > 0)
                                res.Length -= 1;
                            return res.ToString();
                        }
                        else if (SourceText[ReadingPosition] == '\'')
                        {
                            state = 1;
                            continue;
                        }
                        else if (SourceText[ReadingPosition] == '"')
                        {
                            state = 3;
                            continue;
                        }
                        else
                            state = 0;

                        res.Append(SourceText[ReadingPosition]);
                        break;
                    case 3:
                        if (SourceText[ReadingPosition] == '"')
                            state = 0;
                        res.Append(SourceText[ReadingPosition]);
                        break;
                    case 4:
                        //not sure of being inside of comment yet
                        if (SourceText[ReadingPosition] == '*')
                            state = 5;
                        else if (SourceText[ReadingPosition] == '/')
                            state = 7;
                        else
                            state = 0;
                        res.Append(SourceText[ReadingPosition]);
                        break;
                    case 5:
                        //looks being inside of comment
                        if (SourceText[ReadingPosition] == '*')
                            state = 6;
                        res.Append(SourceText[ReadingPosition]);
                        break;
                    case 6:
                        if (SourceText[ReadingPosition] == '/')
                            state = 0;
                        else if (SourceText[ReadingPosition] != '*')
                            state = 5;
                        res.Append(SourceText[ReadingPosition]);
                        break;
                    case 7:
                        //a line comment ends at the line's end, or where "</" ends the script
                        if (SourceText[ReadingPosition] == '\n')
                            state = 0;
                        else if (SourceText[ReadingPosition] == '<' && ReadingPosition + 1 < SourceText.Length && SourceText[ReadingPosition + 1] == '/')
                            state = 2;
                        res.Append(SourceText[ReadingPosition]);
                        break;
                }
            }

            // Returning null tells GetUsefulElements that the input is exhausted.
            if (res.Length == 0)
                return null;
            else
                return res.ToString();
        }

        /// <summary>
        /// Reads one token from ReadingPosition: a text run up to the next '&lt;', a tag up to the
        /// first '&gt;' outside quotes, or a whole &lt;!-- --&gt; comment. For example, `&lt;input
        /// value="a&gt;b"&gt;x` yields `&lt;input value="a&gt;b"&gt;` and then `x`, because the
        /// '&gt;' inside the quotes does not end the tag.
        /// </summary>
        private string GetNextTokenStateElse()
        {
            
            //element capturing
            int state = 0; //0 = not in any, 1 = not passed a start element, 2 = in element, 3 = in single quote, 4 = in double quotes, 5 = is in comment
            StringBuilder res = new StringBuilder();


            for (; ReadingPosition < this.SourceText.Length; ReadingPosition++)
            {
                switch (state)
                {
                    case 0:
                        if (SourceText[ReadingPosition] == '<')
                            state = 2;
                        else
                            state = 1;
                        res.Append(SourceText[ReadingPosition]);
                        break;
                    // Text stops before the '<' without consuming it, so the next call starts with
                    // the tag.
                    case 1:
                        if (SourceText[ReadingPosition] == '<')
                            return res.ToString();

                        res.Append(SourceText[ReadingPosition]);
                        break;
                    case 2:
                        if (SourceText[ReadingPosition] == '>')
                        {
                            // Moving past '>' before returning means the next call starts after
                            // this tag.
                            ReadingPosition++;
                            res.Append('>');
                            return res.ToString();
                        }
                        else if (SourceText[ReadingPosition] == '!')
                        {
                            //comment start?
                            if (ReadingPosition + 2 < SourceText.Length &&
                                SourceText[ReadingPosition + 1] == '-' &&
                                SourceText[ReadingPosition + 2] == '-')
                            {
                                state = 5; //comment
                                res.Append("!--");
                            }
                            continue;
                        }

                        else if (SourceText[ReadingPosition] == '\'')
                            state = 3;
                        else if (SourceText[ReadingPosition] == '"')
                            state = 4;

                        res.Append(SourceText[ReadingPosition]);
                        break;
                    case 3: //in single quote
                        if (SourceText[ReadingPosition] == '\'')
                            state = 2;
                        res.Append(SourceText[ReadingPosition]);
                        break;
                    case 4: //in double quote
                        if (SourceText[ReadingPosition] == '"')
                            state = 2;
                        res.Append(SourceText[ReadingPosition]);
                        break;
                    case 5: //return as a whole element.
                        // Inside the comment, dashes are not copied. The token still starts with
                        // "<!--" and ends with "-->", which is all IsComment checks, and the
                        // closing "-->" is consumed in one step.
                        if (SourceText[ReadingPosition] == '-')
                        {
                            if (ReadingPosition + 2 < SourceText.Length &&
                                SourceText[ReadingPosition + 1] == '-' &&
                                SourceText[ReadingPosition + 2] == '>')
                            {
                                res.Append("-->");
                                ReadingPosition += 3;
                                return res.ToString();
                            }

                        }
                        else
                            res.Append(SourceText[ReadingPosition]);

                        break;
                }
            }

            // At the end of the input a partial token is returned as it is; null means nothing was
            // left.
            if (res.Length == 0)
                return null;
            else
                return res.ToString();

        }
        #endregion

        #region element analyzing methods

        //return strings of only about form, input, <script>, <body>, <html>
        private string[] GetUsefulElements()
        {
            // Runs the token stream through the state stack and returns, in order, only: form
            // tags, select and option tags, inputs whose enclosing state is a form, and text
            // directly inside an option. Every other token only moves the stack or is dropped.
            List<String> ElementList = new List<string>();

            string curElement;
            while ((curElement = GetNextToken()) != null)
            {
                // Comments are dropped before anything else, so they never change the state.
                if (IsComment(curElement))
                    continue;

                ParsingState state= TheParsingStateStack.Peek();

                // Whitespace-only tokens are skipped. In script state such a token is the whole
                // script body, so the script state closes here.
                if (IsEmptyElement(curElement))
                {
                    if (state == ParsingState.IsInScript)
                            TheParsingStateStack.Pop();
                    continue;
                }

                ElementKind kind = GetElementKind(curElement);

                // Style content is read by the markup tokenizer, so its text and any tags are
                // discarded here until </style>.
                if (state == ParsingState.IsInStyle && kind != ElementKind.StyleEnd)
                    continue; //nothing should be parsed in style

                switch (kind)
                {
                    case ElementKind.ScriptStart:
                        // Script, style and body states are entered only while an html state is
                        // open. Without one, script content is tokenized as ordinary markup.
                        TheParsingStateStack.PushIfTheStateExists(ParsingState.IsInHTML, ParsingState.IsInScript);
                        break;
                    case ElementKind.StyleEnd:
                        //pop until < style >
                        TheParsingStateStack.PopToStateIfItExists(ParsingState.IsInStyle);
                        break;
                    case ElementKind.StyleStart:
                        TheParsingStateStack.PushIfTheStateExists(ParsingState.IsInHTML, ParsingState.IsInStyle);
                        break;
                    case ElementKind.BodyEnd:
                        //pop until < body >
                        TheParsingStateStack.PopToStateIfItExists(ParsingState.IsInBody);
                        break;
                    case ElementKind.BodyStart:
                        TheParsingStateStack.PushIfTheStateExists(ParsingState.IsInHTML, ParsingState.IsInBody);
                        break;
                    case ElementKind.FormEnd:
                        //pop until < form >
                        if (TheParsingStateStack.PopToStateIfItExists(ParsingState.IsInForm))
                            ElementList.Add(curElement);
                        break;
                    case ElementKind.FormStart:
                        // In tolerant mode a form is pushed wherever it appears, even inside
                        // another open form.
                        if (_TolerateStupidity)
                        {
                            TheParsingStateStack.Push(ParsingState.IsInForm);
                            ElementList.Add(curElement);
                        }
                        else if (TheParsingStateStack.PushIfTheStateExists(ParsingState.IsInBody, ParsingState.IsInForm))
                            //<form> will be accepted in <body> only. Everything out of <body> is garbage
                            ElementList.Add(curElement);
                        break;
                    case ElementKind.HtmlEnd:
                        //pop until < html >
                        TheParsingStateStack.PopToStateIfItExists(ParsingState.IsInHTML);
                        break;
                    case ElementKind.HtmlStart:
                        // Each <html> pushes a new state, so nested ones stack up and each </html>
                        // closes only the nearest one.
                        TheParsingStateStack.Push(ParsingState.IsInHTML);
                        break;
                    case ElementKind.Input:
                        // Only the top state counts, so an input inside an open select or option
                        // is not collected.
                        if(state == ParsingState.IsInForm)
                            ElementList.Add(curElement);
                        break;
                    // A generated "</option>" is inserted so Parse always sees an end before the
                    // next option or the select end. For example,
                    // `<select><option>A<option>B</select>` inside a form yields option, A,
                    // </option>, option, B, </option>, </select>.
                    case ElementKind.OptionStart:
                        //An option left open ends here, as its end tag may be omitted.
                        if (state == ParsingState.IsInOption && TheParsingStateStack.PopToStateIfItExists(ParsingState.IsInOption))
                            ElementList.Add("</option>");
                        //Option can only be in Select so push if possible.
                        if (TheParsingStateStack.PushIfTheStateExists(ParsingState.IsInSelect, ParsingState.IsInOption))
                            ElementList.Add(curElement);
                        break;
                    case ElementKind.OptionEnd:
                        //"Pop to Option" can also be the time end of the 'Form'
                        if (TheParsingStateStack.PopToStateIfItExists(ParsingState.IsInOption))
                            ElementList.Add(curElement);
                        break;
                    // A select counts only inside a form and an option only inside a select, so
                    // Parse already has a current form and select when their contents arrive.
                    case ElementKind.SelectStart:
                        //Select can only be in Form so push if possible.
                        if (TheParsingStateStack.PushIfTheStateExists(ParsingState.IsInForm, ParsingState.IsInSelect))
                            ElementList.Add(curElement);
                        break;
                    case ElementKind.SelectEnd:
                        if (state == ParsingState.IsInOption && TheParsingStateStack.PopToStateIfItExists(ParsingState.IsInOption))
                            ElementList.Add("</option>");
                        if (TheParsingStateStack.PopToStateIfItExists(ParsingState.IsInSelect))
                            ElementList.Add(curElement);
                        break;
                    // Text counts only as option text. In script state a text token is the script
                    // body, and popping here hands the closing </script> to the markup tokenizer,
                    // where ScriptEnd needs no action.
                    case ElementKind.Text:
                        if (state == ParsingState.IsInOption)
                            ElementList.Add(curElement);
                        else if (state == ParsingState.IsInScript)
                            TheParsingStateStack.Pop();
                        break;
                }//switch

            }//while

            return ElementList.ToArray();
        }

        /// <summary>
        /// Matches the tokens built by the comment branch of GetNextTokenStateElse, which always
        /// start with "&lt;!--" and end with "--&gt;".
        /// </summary>
        private bool IsComment(string element)
        {
            if (element.StartsWith("<!--") && element.EndsWith("-->"))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Also true for an empty string, since there is no character to reject.
        /// </summary>
        private bool IsEmptyElement(string element)
        {
            foreach (char c in element)
                switch (c)
                {
                    case '\t':
                    case '\n':
                    case '\r':
                    case ' ':
                        continue;
                    default:
                        return false;
                }
            return true;
        }

        /// <summary>
        /// Anything not wrapped in angle brackets is Text. The tag name runs to the first space and
        /// is lowercased, so `&lt;FORM name=a&gt;` gives "form" and `&lt;/Select&gt;` gives
        /// "/select". Names not listed below become UninterestingElement.
        /// </summary>
        private ElementKind GetElementKind(string element)
        {
            if(!element.StartsWith("<") ||
                !element.EndsWith(">"))
                 return ElementKind.Text;

            int p= element.IndexOf(' ');
            string tagName;
            if (p < 0)
                tagName = element.Substring(1, element.Length - 2).ToLower();
            else
                tagName = element.Substring(1, p - 1).ToLower();

            switch (tagName)
            {
                case "/body": return ElementKind.BodyEnd;
                case "body": return ElementKind.BodyStart;
                case "/form": return ElementKind.FormEnd;
                case "form": return ElementKind.FormStart;
                case "/html": return ElementKind.HtmlEnd;
                case "html": return ElementKind.HtmlStart;
                case "input": return ElementKind.Input;
                case "/script": return ElementKind.ScriptEnd;
                case "script": return ElementKind.ScriptStart;
                case "/style": return ElementKind.StyleEnd;
                case "style": return ElementKind.StyleStart;
                case "select": return ElementKind.SelectStart;
                case "/select": return ElementKind.SelectEnd;
                case "option": return ElementKind.OptionStart;
                case "/option": return ElementKind.OptionEnd;
                default: return ElementKind.UninterestingElement;
            }
        }

        #endregion

        #region Parse methods and funcs for it.
        /// <summary>
        /// Parses a string content of HTML.
        /// </summary>
        /// <param name="htmlToParse">String to be analyzed</param>
        public void Parse(ref string htmlToParse)
        {
            Parse(ref htmlToParse, null);
        }
        /// <summary>
        /// Parses a string content of HTML.
        /// </summary>
        /// <param name="htmlToParse">String to be analyzed</param>
        public void Parse(ref string htmlToParse, string dumpFilename)
        {
            // All shared state is reset here, so one parser can be reused; the forms from an
            // earlier call are replaced when _ParsedData is reassigned at the end.
            SourceText = htmlToParse.ToCharArray();
            this.ReadingPosition = 0;
            TheParsingStateStack = new ParsingStateStack();
            //just put something into Stack
            TheParsingStateStack.Push(ParsingState.IsInGarbage);
            // The IsInGarbage entry pushed above stays at the bottom of the stack. The only pops
            // that do not name a target state act on a script state that is on top, so every Peek
            // during tokenizing is valid.
            string[] htmlElements = GetUsefulElements();

            // When a file name is given, the filtered tokens are written one per line, showing
            // exactly what the second pass below receives.
            if (dumpFilename != null)
            {
                //dump for debugging
                System.IO.StreamWriter sw = new System.IO.StreamWriter(dumpFilename);
                foreach (string ele in htmlElements)
                    sw.WriteLine(ele);
                sw.Close();
            }

            // The second pass keeps one current form, one current select and one current option.
            // Because these are structs, each Add stores a copy, so a value must be complete
            // before its end tag is reached.
            List<HtmlForm> FormList = new List<HtmlForm>();
            HtmlForm curForm = new HtmlForm();
            HtmlSelect curSelect = new HtmlSelect();
            HtmlOption curOption = new HtmlOption();

            //get data
            foreach (string ele in htmlElements)
            {
                ElementKind kind = GetElementKind(ele);
                switch (kind)
                {
                    case ElementKind.FormStart:
                        // In tolerant mode a form whose end tag never came is still open here,
                        // shown by a non-null InputElements, so it is saved before being replaced.
                        if (_TolerateStupidity && curForm.InputElements != null)
                            FormList.Add(curForm);

                        curForm = new HtmlForm();
                        curForm.Name = GetElementAttribute("name", ele);
                        curForm.ID = GetElementAttribute("id", ele);
                        curForm.InputElements = new HtmlInputCollection();

                        //may have radio buttons
                        curForm.RadioElements = new List<HtmlRadio>();

                        curForm.SelectElements = new List<HtmlSelect>();

                        break;
                    case ElementKind.FormEnd:

                        // FormList holds a copy, so setting the local InputElements to null
                        // afterwards marks the form closed without touching the stored one.
                        FormList.Add(curForm);
                        //tell it is ended
                        curForm.InputElements = null;

                        break;

                    case ElementKind.SelectStart:
                        curSelect = new HtmlSelect();
                        curSelect.Name = GetElementAttribute("name", ele);
                        curSelect.Options = new List<HtmlOption>();
                        break;

                    case ElementKind.SelectEnd:
                        // Options were added to the shared list while the select was open, so the
                        // copy stored here already holds them.
                        curForm.SelectElements.Add(curSelect);
                        break;

                    case ElementKind.OptionStart:
                        curOption = new HtmlOption();
                        curOption.Value = GetElementAttribute("value", ele);
                        break;

                    case ElementKind.OptionEnd:
                        // The end tag, real or generated, is where the finished option is copied
                        // into the select.
                        curSelect.Options.Add(curOption);
                        break;

                    case ElementKind.Text:
                        // Only option text reaches this pass. When tags split an option's text,
                        // the last piece wins.
                        curOption.Text = ele;
                        break;

                    case ElementKind.Input:
                        // GetElementAttribute returns an empty string when type is missing, so
                        // ToLower is safe and such inputs take the non-radio branch with type
                        // Unknown.
                        if (GetElementAttribute("type", ele).ToLower() == "radio")
                        {
                            //radio
                            string name = GetElementAttribute("name", ele);
                            string value = GetElementAttribute("value", ele);
                            bool found = false;
                            // Radios that share a name become one entry whose Values lists each
                            // value in document order.
                            foreach (HtmlRadio hr in curForm.RadioElements)
                            {
                                if (hr.Name == name)
                                {
                                    hr.Values.Add(value);
                                    found = true;
                                    break;
                                }
                            }
                            if (!found)
                            {
                                HtmlRadio rad = new HtmlRadio();
                                rad.Name = name;
                                rad.Values = new List<string>();
                                rad.Values.Add(value);
                                curForm.RadioElements.Add(rad);
                            }
                        }
                        else
                        {
                            HtmlInput inp = new HtmlInput();
                            inp.TheInputType = GetInputType(ele);
                            inp.Name = GetElementAttribute("name", ele);
                            inp.Value = GetElementAttribute("value", ele);
                            curForm.InputElements.Add(inp);
                        }
                        break;
                }
            }//foreach ( string ele in htmlElements )

            //a form left unclosed is kept as well
            if (_TolerateStupidity && curForm.InputElements != null)
                FormList.Add(curForm);

            // Without tolerant mode, a form that has no end tag never reaches FormList.
            _ParsedData = FormList.ToArray();
        }//private void Parse(string htmlToParse)

        /// <summary>
        /// Finds the attribute by searching a lowercased copy for its name after a space, then
        /// after a tab, CR or LF. The lookup therefore ignores case, while the value is read from
        /// the original text with its case kept. The value starts at the first non-space character
        /// after '='; a quoted value runs to the matching quote, an unquoted one to whitespace or
        /// '&gt;'. For example, `&lt;input type="text" name=User&gt;` gives "User" for "name". An
        /// absent attribute gives an empty string.
        /// </summary>
        private string GetElementAttribute(string attributeName, string ele)
        {
            StringBuilder buf = new StringBuilder();
            string lele = ele.ToLower();
            int p = 0;

            attributeName = attributeName.ToLower();

            //find attribute
            p = lele.IndexOf(" " + attributeName);
            if (p < 0)
                p = lele.IndexOf("\t" + attributeName);
            if (p < 0)
                p = lele.IndexOf("\r" + attributeName);
            if (p < 0)
                p = lele.IndexOf("\n" + attributeName);
            // p cannot be 0 for a tag, because index 0 holds the '<'.
            if (p > 0)
            {
                bool hadEquals = false;
                int valueStartPosition = 0;
                //find starting point of the value
                for (int i = p; i < ele.Length; i++)
                {
                    if (ele[i] == '=')
                        hadEquals = true;
                    else if (hadEquals && ele[i] != ' ')
                    {
                        valueStartPosition = i;
                        break;
                    }
                }

                if (ele[valueStartPosition] == '\"')
                {
                    for (int i = valueStartPosition + 1; i < lele.Length; i++)
                    {
                        if (ele[i] == '\"')
                            break;
                        buf.Append(ele[i]);
                    }
                }
                else if (ele[valueStartPosition] == '\'')
                {
                    for (int i = valueStartPosition + 1; i < lele.Length; i++)
                    {
                        if (ele[i] == '\'')
                            break;
                        buf.Append(ele[i]);
                    }
                }
                else
                {
                    for (int i = valueStartPosition; i < lele.Length; i++)
                    {
                        if (ele[i] == ' ' ||
                            ele[i] == '\r' ||
                            ele[i] == '\n' ||
                            ele[i] == '\t' ||
                            ele[i] == '>')
                            break;
                        buf.Append(ele[i]);
                    }
                }
            }
            return buf.ToString();
        }

        /// <summary>
        /// Only text, checkbox, hidden and password are recognized; any other or missing type, such
        /// as submit, maps to Unknown.
        /// </summary>
        private HtmlInputType GetInputType(string ele)
        {
            string elementType = this.GetElementAttribute("type", ele).ToLower();
            switch (elementType)
            {
                case "text":
                    return HtmlInputType.Text;
                case "checkbox":
                    return HtmlInputType.CheckBox;
                case "hidden":
                    return HtmlInputType.Hidden;
                case "password":
                    return HtmlInputType.Password;
            }
            return HtmlInputType.Unknown;
        }
        #endregion

    }//public class HtmlFormParser
}
