using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml.Serialization;
using PocketCoder.VP.VPLogics;
using PocketCoder.VP.VPGraphics;
using PocketCoder.VP.VPExceptions;
using PocketCoder.VP.VPControls;

namespace PocketCoder.VP.VPTranslation
{
    /// <summary>
    /// This class will translate VPComponents to code
    /// </summary>
    public class VPTranslator : IVPTranslator
    {
        /// <summary>
        /// Special characters used in code translation
        /// </summary>
        public enum SpecialCharacters
        {
            /// <summary>
            /// Seperator between arguments
            /// </summary>
            ARGUMENT_SEPERATOR,
            /// <summary>
            /// Operator to finish commands
            /// </summary>
            END_OF_COMMAND,
            /// <summary>
            /// Opening bracket used when encapsulating a function/special-form
            /// </summary>
            FUNCTION_BRACKET_OPEN,
            /// <summary>
            /// Closing bracket used when encapsulating a function/special-form
            /// </summary>
            FUNCTION_BRACKET_CLOSE,
            /// <summary>
            /// Opening bracket used when encapsulating a block
            /// </summary>
            BLOCK_BRACKET_OPEN,
            /// <summary>
            /// Closing bracket used when encapsulating a block
            /// </summary>
            BLOCK_BRACKET_CLOSE,
            /// <summary>
            /// Operator opening a comment block
            /// </summary>
            COMMENT_OPEN,
            /// <summary>
            /// Operator closing a comment block
            /// </summary>
            COMMENT_CLOSE,
            /// <summary>
            /// Opening an inline comment
            /// </summary>
            COMMENT_LINE,
            /// <summary>
            /// Operator for member access
            /// </summary>
            SELF,
            /// <summary>
            /// Optional third bracket
            /// </summary>
            PASS
        }

        /// <summary>
        /// Tokens used in translation template
        /// </summary>
        public enum TTokens
        {
            /// <summary>
            /// No token invalid
            /// </summary>
            NONE,
            /// <summary>
            /// Import token where java import keyword will be produced
            /// </summary>
            IMPORTS, 
            /// <summary>
            /// Global scope will be translated at this token point
            /// </summary>
            GLOBALS,
            /// <summary>
            /// Receive scope will be translated at this token point
            /// </summary>
            RECEIVE,
            /// <summary>
            /// Main scope will be traslated at this token point
            /// </summary>
            MAIN
        }

        /// <summary>
        /// Escape sequeces for output format control
        /// </summary>
        public enum ESCSequencers
        { 
            /// <summary>
            /// Escape sequence for newline
            /// </summary>
            NEWLINE,
            /// <summary>
            /// Escape sequence [TABSTART] tabs
            /// </summary>
            TAB
        }

        /// <summary>
        /// Translation options
        /// </summary>
        [Flags]
        public enum TOption
        {
            /// <summary>
            /// Translate Replacable logics from user's code
            /// </summary>
            TRANSLATE_REPLACEABLES = 0x1,
            /// <summary>
            /// Produce command closing operator after code statement
            /// </summary>
            CLOSE_COMMANDS = 0x2,
            /// <summary>
            /// Encapsulate blocks
            /// </summary>
            ENCAPSULATE_BLOCKS = 0x4,
            /// <summary>
            /// Produce comments
            /// </summary>
            COMMENT_OUTPUT = 0x8,
            /// <summary>
            /// Produce type defintions for variables
            /// </summary>
            PRODUCE_TYPE_DEF = 0x10
        }

        /// <summary>
        /// Translation component for functions
        /// </summary>
        public class VPFunctionTranslator : VPTranslationTracer.VPNestedTranslator
        {
            VPFunction Func;

            /// <summary>
            /// Initialize a function trace component
            /// </summary>
            /// <param name="func">Targeted function</param>
            public VPFunctionTranslator(VPFunction func)
            {
                Func = func;
            }

            /// <summary>
            /// Start code production
            /// </summary>
            public override void Start()
            {
                if (Translator == null)
                    throw new InvalidOperationException(Resources.getStr("Translator is null"));
                Translator.Append(Func.Code);
                Translator.AppendSPCHAR(SpecialCharacters.FUNCTION_BRACKET_OPEN);
            }

            /// <summary>
            /// Close code production
            /// </summary>
            public override void Close()
            {
                if (Translator == null)
                    throw new InvalidOperationException(Resources.getStr("Translator is null"));
                Translator.AppendSPCHAR(SpecialCharacters.FUNCTION_BRACKET_CLOSE);
            }

            private void ProduceTypeDefinition(VPComponent RtComp)
            {
                if (Translator == null)
                    throw new InvalidOperationException(Resources.getStr("Translator is null"));
                if (!Translator.CheckOption(VPTranslator.TOption.PRODUCE_TYPE_DEF))
                    return;
                // Type text is written only for a primitive constructor whose left child is an
                // assigned variable, and only at that variable's first binding. The declaration
                // therefore appears once, and later assignments stay bare.
                if (Func.IsPrimConstructor() && RtComp.GetLeftChild().IsAssigned())
                {
                    VPVariable var = RtComp.GetLeftChild().AssignedVar;
                    if (var.GetFirstBinding() == RtComp)
                    {
                        if (var is VPCompositeVar)
                        {
                            VPEvalType ct = ((VPCompositeVar)var).EvalType;
                            // Composite variables take their type text from their package. If the
                            // lookup or cast fails, the type is omitted and translation goes on.
                            try
                            {
                                VPCompTypePackage cp = ((VPCompTypePackage)
                                    VPFactoryManagement.Instance.GetPackage(ct));
                                Translator.Append("",
                                    cp.Translate(Translator, ((VPCompositeVar)var)),
                                    " ");
                            }
                            catch
                            { 
                                
                            }
                        }
                        else if (var.GetFirstBinding() == RtComp)
                            Translator.Append(
                                "",
                                Translator.ConvertType(var.GetPrimeType()),
                                " ");
                    }
                }
            }

            private void TranslateInfix(VPComponent RtComp)
            {
                // Package operators get no surrounding function brackets. Others are bracketed and
                // followed by a space.
                if (!Func.IsPackageOp())
                    Translator.AppendSPCHAR(SpecialCharacters.FUNCTION_BRACKET_OPEN);
                // Type text goes before the left operand so the result reads as a declaration.
                ProduceTypeDefinition(RtComp);
                Translator.Translate(RtComp.GetLeftChild());
                Translator.Append("", Func.Code, " ");
                Translator.Translate(RtComp.GetRightChild());
                if (!Func.IsPackageOp())
                {
                    Translator.AppendSPCHAR(SpecialCharacters.FUNCTION_BRACKET_CLOSE);
                    Translator.Append(" ");
                }
            }

            private void TranslatePrefix(VPComponent RtComp)
            {
                Start();
                // A separator and a space go between arguments only. Three children give code,
                // open bracket, a, separator, b, separator, c, close bracket; no children give
                // just the brackets.
                for (int i = 0; i < RtComp.Children.Count; i++)
                {
                    Translator.Translate(RtComp.Children[i]);
                    if (i < RtComp.Children.Count - 1)
                    {
                        Translator.AppendSPCHAR(SpecialCharacters.ARGUMENT_SEPERATOR);
                        Translator.Append(" ");
                    }
                }
                Close();
            }

            /// <summary>
            /// Main trace method
            /// </summary>
            /// <param name="RtComp">The component to produce code on</param>
            /// <returns>TRUE if the production went fine, FALSE if it failed</returns>
            public override bool Translate(VPComponent RtComp)
            {
                if (Translator == null)
                    throw new InvalidOperationException(Resources.getStr("Translator is null"));
                if (Tracer == null)
                    throw new InvalidOperationException(Resources.getStr("Tracer is null"));
                // Set before tracing, so an error announced during translation is tied to this
                // component.
                Comp = RtComp;
                Tracer.Trace(this, delegate
                {
                    // Exceptions from translation are dropped here, so Trace still completes the
                    // mark and pops the stack. Any partial output stays in the text.
                    try
                    {
                        if (Func.Infix)
                            TranslateInfix(RtComp);
                        else
                            TranslatePrefix(RtComp);

                        // Only a statement root gets the end-of-command character; nested calls do
                        // not.
                        if (RtComp.IsHead() && Translator.CheckOption(VPTranslator.TOption.CLOSE_COMMANDS))
                            Translator.AppendSPCHAR(SpecialCharacters.END_OF_COMMAND);
                    }
                    catch
                    {
                    }
                    return;
                });
                return Translated();
            }
        }

        /// <summary>
        /// Translator component for special forms
        /// </summary>
        public class VPSpecialFormTranslator : VPTranslationTracer.VPNestedTranslator
        {
            VPSpecialForm SpecialForm;

            /// <summary>
            /// Initialize a special form component
            /// </summary>
            /// <param name="sf">Targeted special form</param>
            public VPSpecialFormTranslator(VPSpecialForm sf)
            {
                SpecialForm = sf;
                
            }

            /// <summary>
            /// Start code production
            /// </summary>
            public override void Start()
            {
                if (Translator == null)
                    throw new InvalidOperationException(Resources.getStr("Translator is null"));
                Translator.Append("", SpecialForm.Code, " ");
            }

            /// <summary>
            /// Close code production
            /// </summary>
            public override void Close()
            {
                throw new Exception(Resources.getStr("The method or operation is not implemented."));
            }

            /// <summary>
            /// Main trace method
            /// </summary>
            /// <param name="RtComp">The component to produce code on</param>
            /// <returns>TRUE if the production went fine, FALSE if it failed</returns>
            public override bool Translate(VPComponent RtComp)
            {
                if (Translator == null)
                    throw new InvalidOperationException(Resources.getStr("Translator is null"));
                if (Tracer == null)
                    throw new InvalidOperationException(Resources.getStr("Tracer is null"));
                Comp = RtComp;
                Tracer.Trace(this, delegate
                {
                    // Children follow the special form's code with no separators or brackets, and
                    // Close is not called. Exceptions are not caught here, unlike in the function
                    // translator.
                    Start();
                    for (int i = 0; i < RtComp.Children.Count; i++)
                    {
                        Translator.Translate(RtComp.Children[i]);
                    }
                    return;
                });
                return Translated();
            }
        }

        /// <summary>
        /// Codeproduction for simple logic components
        /// </summary>
        class VPSimpleLogicTranslator
        {
            private static void CheckSelf(VPComponent RtComp, VPTranslator Translator)
            {
                if (RtComp is VPDynComponent && ((VPDynComponent)RtComp).IsAssigned() && ((VPDynComponent)RtComp).AssignedVar.IsGlobal())
                {
                    Translator.AppendSPCHAR(SpecialCharacters.SELF);
                    Translator.Append(".");
                }
            }

            private static bool NeedsQuotation(VPComponent RtComp)
            {
                if (!RtComp.CompareType(VPEvalType.StringExp))
                    return false;
                if (RtComp is VPDynComponent && ((VPDynComponent)RtComp).IsAssigned())
                    return false;
                return true;
            }

            private static String AddQuotation(string str)
            {
                return "\"" + str + "\"";
            }

            private static bool TextChanged(VPComponent RtComp)
            {
                try
                {
                    // Any failure to get the placeholder counts as unchanged, so the slot is
                    // reported as an error.
                    return !RtComp.Text.Equals(VPFactoryManagement.Instance.GetPlaceholderLogic(RtComp.EvalType).Text);
                }
                catch
                {
                }
                return false;
            }

            /// <summary>
            /// Produce code of a single component
            /// </summary>
            /// <param name="RtComp">Component to translate</param>
            /// <param name="Translator">Calling translator object</param>
            /// <returns>Always TRUE</returns>
            public static bool Translate(VPComponent RtComp, VPTranslator Translator)
            {
                
                // Outside the global scope, references to global variables are prefixed with the
                // SELF character and a dot.
                if (!Translator.TranslationScope.Equals(VPScope.GLOBAL))
                    CheckSelf(RtComp, Translator);

                // Replaceable logic is a placeholder slot. Its text counts as user input only when
                // it differs from the factory placeholder text.
                if (RtComp.Logic.IsReplaceable())
                {
                    bool changed = TextChanged(RtComp);
                    // With TRANSLATE_REPLACEABLES, unchanged placeholder text is written as is.
                    // Without it, a single space stands in.
                    if (Translator.CheckOption(VPTranslator.TOption.TRANSLATE_REPLACEABLES) || changed)
                    {
                        // Only changed string literals get quotes. A string component bound to a
                        // variable is a name and stays bare.
                        if (changed && NeedsQuotation(RtComp))
                            Translator.Append(AddQuotation(RtComp.Text));
                        else
                            Translator.Append(RtComp.Text);
                    }
                    else
                        Translator.Append(" ");
                    // An unchanged placeholder is reported as an error whether or not its text was
                    // written.
                    if (!changed)
                        Translator.Tracer.AnnounceError();
                }
                else if (!RtComp.Logic.IsBlock())
                    Translator.Append(RtComp.Text);
                else
                    Translator.AppendPass(RtComp.Niveau);
                
                // One space separates a component's text from its children, or from its right
                // sibling when it has no children. Children follow each other without separators.
                if (RtComp.HasChildren())
                {
                    Translator.Append(" ");
                    foreach (VPComponent child in RtComp.Children)
                        Translator.Translate(child);
                }
                else if (RtComp.GetRightSibling() != null)
                    Translator.Append(" ");                    

                // Always true, so a row whose head is simple logic always ends with a newline.
                return true;
            }
        }


        /// <summary>
        /// Can tell if a logic is appropriate for translation
        /// </summary>
        /// <param name="logic">The logic to check</param>
        /// <returns>TRUE if the logic can be translated FALSE if the the translation depends on the position in the environment</returns>
        private bool Translateable(VPLogic logic)
        {
            // Block logic is translatable only when its row is deeper than the previous row.
            if (logic.IsBlock() && (current.Niveau <= lastniveau))
                return false;
            return true;
        }

        /// <summary>
        /// Produce block opening and closing brackets automatically
        /// </summary>
        /// <param name="niveau">Level of the row that follows</param>
        private void EncapsulateBlock(int niveau)
        {
            if (!CheckOption(TOption.ENCAPSULATE_BLOCKS))
                return;
            // A closing bracket is written for each level the row steps back, indented to the
            // level it steps back to; one opening bracket is written to the old level. For example,
            // going from level 0 to 1 with TabStart 1 gives one tab, an open bracket and a newline.
            if (lastniveau > niveau)
            {
                for (int n = lastniveau - 1; n >= niveau; n--)
                {
                    AppendESC(ESCSequencers.TAB, n + TabStart);
                    AppendSPCHAR(SpecialCharacters.BLOCK_BRACKET_CLOSE);
                    AppendESC(ESCSequencers.NEWLINE);
                }
            }
            else if (niveau > lastniveau)
            {
                AppendESC(ESCSequencers.TAB, lastniveau + TabStart);
                AppendSPCHAR(SpecialCharacters.BLOCK_BRACKET_OPEN);
                AppendESC(ESCSequencers.NEWLINE);
            }
            else
                return;
        }

        /// <summary>
        /// Manual production of block brackets
        /// </summary>
        /// <param name="open">True indicates a openong bracket, FALSE a closing bracket</param>
        private void Encapsulate(bool open)
        {
            if (!CheckOption(TOption.ENCAPSULATE_BLOCKS))
                return;
            // TabStart drops before a closing bracket and rises after an opening one. Both
            // brackets then align and the enclosed page sits one tab deeper. For example, TabStart
            // 1 puts the brackets at one tab and the rows at their level plus two.
            if (!open)
                TabStart--;
            AppendESC(ESCSequencers.TAB, TabStart);
            AppendSPCHAR(open ? SpecialCharacters.BLOCK_BRACKET_OPEN : SpecialCharacters.BLOCK_BRACKET_CLOSE);
            if (open)
                TabStart++;
            AppendESC(ESCSequencers.NEWLINE);
        }

        private TTokens ToToken(string str, bool extracttabs)
        {
            TTokens token = TTokens.NONE;

            // The four checks test distinct prefixes, so at most one matches. Leading blanks are
            // ignored for the match.
            if (str.Trim().StartsWith("[~" + TTokens.GLOBALS + "~]"))
                token = TTokens.GLOBALS;
            if (str.Trim().StartsWith("[~" + TTokens.IMPORTS + "~]"))
                token = TTokens.IMPORTS;
            if (str.Trim().StartsWith("[~" + TTokens.MAIN + "~]"))
                token = TTokens.MAIN;
            if (str.Trim().StartsWith("[~" + TTokens.RECEIVE + "~]"))
                token = TTokens.RECEIVE;
            if (!token.Equals(TTokens.NONE))
                if (extracttabs)
                {
                    // Reads a tab count from the line's last bracketed part; for example,
                    // "[~MAIN~][2]" gives 2. When nothing parses, as with "[~MAIN~]", tabstart
                    // keeps its value, which carries over to later tokens.
                    str = str.Substring(str.LastIndexOf('['));
                    str = str.Substring(1, str.Length - 2);
                    try
                    {
                        tabstart = int.Parse(str);
                    }
                    catch { }
                }
            return token;
        }

        private bool CheckForComments(VPComponent RtComp)
        {
            if (RtComp.Logic.IsCommentFunction())
                return true;
            // A primitive constructor whose right child is a comment function also counts as a
            // comment.
            if (RtComp.Logic.IsPrimConstructor() && RtComp.GetRightChild().Logic.IsCommentFunction())
                return true;
            return false;
        }

        private bool ProduceComment(VPComponent comp)
        {
            // With comments off, nothing is written and false is returned, so the row gets no
            // newline.
            if (!CheckOption(TOption.COMMENT_OUTPUT))
                return false;
            // Only the right-hand comment is translated; the left side is dropped.
            if (comp.Logic.IsPrimConstructor())
                return Translate(comp.GetRightChild());
            return tracer.Invoke(new VPFunctionTranslator((VPFunction)comp.Logic), comp);
        }

        private int TabStart
        {
            get { return tabstart; }
            set { tabstart = value; }
        }
        /// <summary>
        /// This default holds only until the constructor replaces it with the options from the info
        /// file.
        /// </summary>
        protected TOption options = TOption.TRANSLATE_REPLACEABLES | TOption.COMMENT_OUTPUT;
        protected string directory;
        protected StreamWriter output;
        protected StringBuilder sb;
        protected List<String> importList;
        protected int lastniveau;
        protected VPComponentRow current;
        protected VPScope TranslationScope;
        private int tabstart;
        private int line;
        private VPTranslationInfos infos;
        private VPTranslationTracer tracer;

        private bool delay; //Indicates delayed writing to the stream

        /// <summary>
        /// Append a textual string to the translation
        /// </summary>
        /// <param name="str">String to append</param>
        public void Append(string str)
        {
            // The builder always gets the text; the stream gets it only when no page is being
            // buffered.
            sb.Append(str);
            if (output != null && !delay)
                output.Write(str);
        }

        /// <summary>
        /// Append a textual string to the translation with pre- and postfix
        /// </summary>
        /// <param name="prefix">Prefix added</param>
        /// <param name="str">String to append</param>
        /// <param name="postfix">Postfix added</param>
        public void Append(string prefix, string str, string postfix)
        {
            str = prefix + str + postfix;
            sb.Append(str);
            if (output != null && !delay)
                output.Write(str);
        }

        /// <summary>
        /// Append a escape sequence
        /// </summary>
        /// <param name="sequence"></param>
        public void AppendESC(ESCSequencers sequence)
        {
            switch (sequence)
            {
                case ESCSequencers.NEWLINE:
                    Append("\r\n");
                    break;
                case ESCSequencers.TAB:
                    Append("\t");
                    break;
            }
        }

        /// <summary>
        /// Append a escape sequence for n times
        /// </summary>
        /// <param name="sequence">Scape sequence No.</param>
        /// <param name="count">Number of times which the sequence is appended</param>
        public void AppendESC(ESCSequencers sequence, int count)
        {
            string str = "";
            switch (sequence)
            {
                case ESCSequencers.NEWLINE:
                    str = "\r\n";
                    break;
                case ESCSequencers.TAB:
                    str = "\t";
                    break;
            }
            // A count of zero or less writes nothing.
            if (str != "")
                for (int i = 0; i < count; i++)
                    Append(str);
        }

        /// <summary>
        /// Append a special character
        /// </summary>
        /// <param name="sc">The special character to append</param>
        public void AppendSPCHAR(SpecialCharacters sc)
        {
            Append(TranslationInfos.GetInfo(sc));
        }

        /// <summary>
        /// Append a passing character
        /// </summary>
        /// <param name="tabs">Number of tabs which needs to be produced after pass character</param>
        public void AppendPass(int tabs)
        {
            if (TranslationScope.Equals(VPScope.GLOBAL))
                return;
            if (!String.Equals(TranslationInfos.GetInfo(SpecialCharacters.PASS), ""))
                AppendSPCHAR(SpecialCharacters.PASS);
        }

        /// <summary>
        /// Get translation string for escape sequence
        /// </summary>
        /// <param name="seq">Sequnece to get translation string from</param>
        /// <returns>Translation string of the escape sequence</returns>
        public String ConvertESC(ESCSequencers seq)
        {
            switch(seq)
            {
                case ESCSequencers.NEWLINE:
                    return "\r\n";
                case ESCSequencers.TAB:
                    return "\t";               
            }

            return "";
        }

        /// <summary>
        /// Get current length of the string constructor
        /// </summary>
        /// <returns>The current length of the key part of the translation string</returns>
        public int TranslationLength()
        {
            return sb.Length;
        }

        /// <summary>
        /// Access to VP alias infos and modifiers
        /// </summary>
        public VPTranslationInfos TranslationInfos
        {
            get { return infos; }
        }

        /// <summary>
        /// Access to trace the RT during translation
        /// </summary>
        public VPTranslationTracer Tracer 
        { 
            get { return tracer; } 
        }

        /// <summary>
        /// Get the index of the line which is being translated
        /// </summary>
        public int Line
        {
            get { return line; }
        }

        /// <summary>
        /// Translate a page
        /// </summary>
        /// <param name="scope">The pages scope</param>
        public void TranslatePage(VPScope scope)
        {
            current = VPEnvironment.Instance.GetStartRow(scope);
            TranslationScope = scope;
            // When writing to a stream, each page is buffered. The builder is replaced, so it now
            // holds only this page, and trace marks index into it. The stream gets the page at the
            // end, and only if no error was queued while translating it.
            delay = !(output == null);
            int start = 0;
            if (delay)
            {
                start = Tracer.ErrorQueue.Count;
                sb = new StringBuilder();
            }

            // Line counts rows from 1 within each page, and traced errors report it.
            line = 1;
            bool produce = true;

            while (current != null)
            {
                EncapsulateBlock(current.Niveau);
                // A head that produced no code gets no newline. The next row then continues on the
                // same line and is not indented again.
                if (produce)
                    AppendESC(ESCSequencers.TAB, current.Niveau + TabStart);

                if (Translate(current.Head))
                {
                    produce = true;
                    AppendESC(ESCSequencers.NEWLINE);
                }
                else
                    produce = false;
                
                
                lastniveau = current.Niveau;
                current = current.Next;
                line++;
            }
            // The blocks still open at the page end are closed, so the next page starts at level 0.
            EncapsulateBlock(0);
            lastniveau = 0;

            if (delay)
            {
                delay = false;
                // Compares against the queue size taken before the page. Any newly traced error
                // replaces the whole page with one notice line, indented by TabStart.
                if (start == Tracer.ErrorQueue.Count)
                    output.Write(sb.ToString());
                else
                {
                    AppendESC(ESCSequencers.TAB, TabStart);
                    Append(Resources.getStr("Invalid user code. Code integration disabled"));
                    AppendESC(ESCSequencers.NEWLINE);
                }
            }
        }

        private void TranslateImports()
        {
            if (Imports == null)
                return;
            foreach (String str in Imports)
            {
                AppendESC(ESCSequencers.TAB, TabStart);
                // Each import gets TabStart indentation, the "import " keyword and, with
                // CLOSE_COMMANDS, the CC text from the infos.
                Append("import ", str, "");
                if (CheckOption(TOption.CLOSE_COMMANDS))
                    Append(TranslationInfos.CC);
                AppendESC(ESCSequencers.NEWLINE);
            }
        }

        /// <summary>
        /// Initialize translation
        /// </summary>
        public void Start()
        {
            // Resets per run; tabstart is not reset between pages, lastniveau is at each page end.
            sb = new StringBuilder();
            Tracer.Reset();
            lastniveau = 0;
            tabstart = 0;
        }

        /// <summary>
        /// Finalize translation
        /// </summary>
        public void Close()
        {
            sb = null;
            current = null;
            // Closing the writer also closes the stream passed to Translate(Stream).
            if (output != null)
                output.Close();
            output = null;
            // The error queue is kept, so errors can still be queried after Close.
            tracer.TranslationStack.Clear();
        }

        /// <summary>
        /// Translate a VP component
        /// </summary>
        /// <param name="comp">The component be translated</param>
        /// <returns>TRUE if translation succeeds, FALSE if it fails</returns>
        public bool Translate(VPComponent comp)
        {
            if (CheckForComments(comp))
                return ProduceComment(comp);

            if (comp.Logic is VPFunction)
                return tracer.Invoke(new VPFunctionTranslator((VPFunction)comp.Logic), comp);

            if (comp.Logic is VPSpecialForm)
                return tracer.Invoke(new VPSpecialFormTranslator((VPSpecialForm)comp.Logic), comp);

            return VPSimpleLogicTranslator.Translate(comp, this);
        }

        private void SimpleTranslate()
        {
            string input;
            FileStream fs = null;
            try
            {
                // directory is joined by plain concatenation, so it must end with a path
                // separator.
                fs = new FileStream(directory + "ClassFrame.txt", FileMode.Open);

                StreamReader reader = new StreamReader(fs);
                while (!reader.EndOfStream)
                {
                    input = reader.ReadLine();
                    // Template lines are read without line ends. Plain lines get CRLF back, and
                    // token lines are replaced by generated code.
                    switch (ToToken(input, true))
                    {
                        case TTokens.NONE:
                            Append(
                                "",
                                input,
                                ConvertESC(ESCSequencers.NEWLINE)
                            );
                            break;
                        case TTokens.IMPORTS:
                            TranslateImports();
                            break;
                        // Globals are not bracketed; RECEIVE and MAIN pages are wrapped in block
                        // brackets.
                        case TTokens.GLOBALS:
                            TranslatePage(VPScope.GLOBAL);
                            break;
                        case TTokens.RECEIVE:
                            Encapsulate(true);
                            TranslatePage(VPScope.RECEIVE);
                            Encapsulate(false);
                            break;
                        case TTokens.MAIN:
                            Encapsulate(true);
                            TranslatePage(VPScope.MAIN);
                            Encapsulate(false);
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure, including a missing template, surfaces as VPTranslationException.
                throw new VPTranslationException(Resources.getStr("Translation process failed"), e);
            }
            finally
            {
                if (fs != null)
                    fs.Close();
            }
        }

        /// <summary>
        /// Translate into the given output
        /// </summary>
        /// <param name="output">Stream that is the new translation output</param>
        /// <returns>TRUE if no code parsing error has been detected, FALSE elsewise</returns>
        public bool Translate(Stream output)
        {
            // Without a stream, output only builds up in the builder and pages are not buffered.
            this.output = output == null? null : new StreamWriter(output);
            try
            {
                Start();
                SimpleTranslate();
            }
            finally
            {
                Close();
            }
            // Read after Close, which leaves the error queue intact.
            return !Tracer.IsDefectiveCode();
        }

        /// <summary>
        /// Perform normal translation
        /// </summary>
        /// <returns>The production code string</returns>
        public string Translate()
        {
            Start();
            SimpleTranslate();
            // Taken before Close, which nulls the builder and would make GetTranslation throw.
            String code = GetTranslation();
            Close();
            return code;
        }
        
        /// <summary>
        /// Get a string of the current translation
        /// </summary>
        /// <returns>The production code string</returns>
        public string GetTranslation()
        {
            // Empty holds before Start and after Close.
            if (Empty)
                throw new InvalidOperationException(Resources.getStr("No translation found"));
            return sb.ToString();
        }

        /// <summary>
        /// Convert a type to its target correspondence
        /// </summary>
        /// <param name="type">The type be converted</param>
        /// <returns>Returns the converted type</returns>
        public string ConvertType(VPEvalType type)
        {
            return TranslationInfos.GetInfo(type);
        }

        /// <summary>
        /// List of import operators
        /// </summary>
        public List<String> Imports
        {
            get { return importList; }
        }

        /// <summary>
        /// Check if the translator is loaded already
        /// </summary>
        public bool Empty
        {
            get { return sb == null; }
        }

        /// <summary>
        /// Get the translation info class
        /// </summary>
        /// <returns>An instance of a infos class</returns>
        public VPTranslationInfos GetInfos()
        {
            return infos;
        }

        /// <summary>
        /// Check if a option is set
        /// </summary>
        /// <param name="option">Option to check</param>
        /// <returns>TRUE if option is set, FALSE it is cleared</returns>
        public bool CheckOption(TOption option)
        {
            // With combined flags, this is true only if every flag is set.
            return (options & option) == option;
        }

        /// <summary>
        /// Set/add options
        /// </summary>
        /// <param name="option">Option to set</param>
        /// <param name="replace">Option will be overwritten when TRUE</param>
        public void SetOptions(TOption option, bool replace)
        {
            // replace drops all earlier options; otherwise the flags are added.
            if (replace)
                options = option;
            else
                options |= option;
        }

        /// <summary>
        /// Init a translator
        /// </summary>
        /// <param name="directory">Path to directory where the translation template is located</param>
        public VPTranslator(string directory)
        {
            this.directory = directory;
            tracer = new VPTranslationTracer(this);
            importList = new List<String>();

            FileStream fs = null;
            try
            {
                // On any load failure, the file is recreated with default infos, overwriting an
                // existing one. Construction throws only if that also fails.
                fs = new FileStream(directory + "TInfos.xml", FileMode.Open);
                infos = VPTranslationInfos.Deserialize(fs);
            }
            catch
            {
                try
                {
                    if (fs != null)
                        fs.Close();
                    fs = new FileStream(directory + "TInfos.xml", FileMode.Create);
                    infos = new VPTranslationInfos();
                    infos.Serialize(fs, true, this);
                }
                catch (Exception e)
                {
                    if (fs != null)
                        fs.Close();
                    throw new VPTranslationException(Resources.getStr("Unable to load translator info file"), e);
                }
            }
            if (fs != null)
                fs.Close();
            // Options from the info file replace the field default.
            options = infos.GetOptions();
        }
    }

    /// <summary>
    /// Debug translation tracer, used to trace back user input errors
    /// </summary>
    public class VPTranslationTracer
    {
        /// <summary>
        /// A translation mark, used for supexpression translation
        /// </summary>
        public struct VPTranslationMark
        {
            /// <summary>
            /// Start index on translation string
            /// </summary>
            public int Start;
            /// <summary>
            /// Length of the supertranslatio on translation string
            /// </summary>
            public int Length;

            /// <summary>
            /// Initialize a translation mark
            /// </summary>
            /// <param name="start">Translation start-index</param>
            /// <param name="length">Translation length</param>
            public VPTranslationMark(int start, int length)
            {
                Start = start;
                Length = length;
            }

            /// <summary>
            /// Initialize a translations mark
            /// </summary>
            /// <param name="start">Translation start-index</param>
            public VPTranslationMark(int start)
            {
                Start = start;
                Length = 0;
            }
        }

        /// <summary>
        /// Stored translation errors
        /// </summary>
        public struct VPTranslationError
        {
            /// <summary>
            /// Failed translation root
            /// </summary>
            public VPComponent Comp;
            /// <summary>
            /// Failed code
            /// </summary>
            public string Code;
            /// <summary>
            /// Line where an error occured
            /// </summary>
            public int Line;

            /// <summary>
            /// Initialize stored errors
            /// </summary>
            /// <param name="comp">Translation error component root</param>
            /// <param name="code">Textual code input by the user and failed</param>
            /// <param name="line">Line where an error occured</param>
            public VPTranslationError(VPComponent comp, string code, int line)
            {
                Comp = comp;
                Code = code;
                Line = line;
            }
        }

        /// <summary>
        /// Abstract trace component
        /// </summary>
        public abstract class VPNestedTranslator : IVPTranslator
        {
            VPTranslator translator;
            VPTranslationTracer tracer;
            VPTranslationMark mark;
            VPComponent comp;

            /// <summary>
            /// Start supertranslation sequence
            /// </summary>
            public abstract void Start();
            /// <summary>
            /// Close supertranslation sequence
            /// </summary>
            public abstract void Close();
            /// <summary>
            /// Main trace method which needs to be overwritten by trace component
            /// </summary>
            /// <param name="RtComp">Root component to supertranslate</param>
            /// <returns>TRUE if supertranslation succeeded FALSE if an error occured</returns>
            public abstract bool Translate(VPComponent RtComp);

            /// <summary>
            /// Initialize trace component
            /// </summary>
            public VPNestedTranslator()
            {
                // The mark starts empty, so Translated stays false until a trace sets its length.
                Mark = new VPTranslationMark();
            }

            /// <summary>
            /// Initalize a trace component
            /// </summary>
            /// <param name="translator">Translator instance to use for translation</param>
            public VPNestedTranslator(VPTranslator translator) : this()
            {
                Translator = translator;
            }

            /// <summary>
            /// Get most recent produced translation
            /// </summary>
            /// <returns>Returns the producted translation code</returns>
            public string GetTranslation()
            {
                if (Translator == null)
                    throw new InvalidOperationException(Resources.getStr("Translator is null"));
                try
                {
                    // The mark is relative to the current builder. If it lies outside, Substring
                    // throws, which ends in VPTranslationException.
                    return Translator.GetTranslation().Substring(Mark.Start, Mark.Length);
                }
                catch
                {
                }
                throw new VPTranslationException(Resources.getStr("Evaluation supexpression failed"));
            }

            /// <summary>
            /// Convert a type to its target system corrspondence
            /// </summary>
            /// <param name="type">Type which needs to be converted</param>
            /// <returns>String containing the name of the corresponding system type</returns>
            public string ConvertType(VPEvalType type)
            {
                throw new NotSupportedException(Resources.getStr("Nested translator does not support type conversion."));                    
            }

            /// <summary>
            /// Unspecified translation method
            /// </summary>
            /// <param name="stream">Output stream for translation</param>
            /// <returns>TRUE if the translation succeeds FALSE if it fails</returns>
            public bool Translate(Stream stream)
            {
                throw new NotSupportedException(Resources.getStr("Nested translator does not support unspecified translation."));
            }

            /// <summary>
            /// Gives access to translation options
            /// </summary>
            /// <returns>The local translation infos</returns>
            public VPTranslationInfos GetInfos()
            {
                throw new NotSupportedException(Resources.getStr("Nested translator does not support type conversion."));
            }

            /// <summary>
            /// Check if there was a translation output from the most recent translation
            /// </summary>
            /// <returns>TRUE if producted code has a length greater then zero FALSE elsewise</returns>
            public bool Translated()
            {
                // Zero-length output counts as failure. TranslatePage turns that into a missing
                // newline.
                return Mark.Length > 0;
            }

            /// <summary>
            /// Tracer
            /// </summary>
            public VPTranslationTracer Tracer
            {
                get { return tracer; }
                set { tracer = value; }
            }

            /// <summary>
            /// Produced mark
            /// </summary>
            public VPTranslationMark Mark
            {
                get { return mark; }
                set { mark = value; }
            }

            /// <summary>
            /// Translator
            /// </summary>
            public VPTranslator Translator
            {
                get { return translator; }
                set { translator = value; }
            }

            /// <summary>
            /// Root translation componentt
            /// </summary>
            public VPComponent Comp
            {
                get { return comp; }
                set { comp = value; }
            }
        }

        protected VPTranslator Translator;
        private Stack<VPNestedTranslator> translationStack;
        private Queue<VPTranslationError> errorQueue;
        private VPComponent errorRoot;
        private bool overflow;
        private int max_tracebacks = 20;

        /// <summary>
        /// Initialize a tracer
        /// </summary>
        /// <param name="translator">Translator being traced</param>
        public VPTranslationTracer(VPTranslator translator)
        {
            translationStack = new Stack<VPNestedTranslator>();
            errorQueue = new Queue<VPTranslationError>();
            Translator = translator;
        }

        /// <summary>
        /// Reset the traced errors
        /// </summary>
        public void Reset()
        {
            overflow = false;
            ErrorQueue.Clear();
        }

        private void Stop(VPNestedTranslator translator)
        {
            int start = translator.Mark.Start;
            // The mark length is the text added since Trace began. For example, start 120 with a
            // current length of 135 gives a mark of 120, 15.
            translator.Mark = new VPTranslationMark(start, Translator.TranslationLength() - start);
            if (errorRoot != null)
                TraceError();
            // Pops only after error tracing, since TraceError reads the stopping translator from
            // the stack top.
            TranslationStack.Pop();
        }

        /// <summary>
        /// Run a trace method and mark the code it produces
        /// </summary>
        /// <param name="translator">Trace component</param>
        /// <param name="traceMethode">Method producing the code</param>
        public void Trace(VPNestedTranslator translator, VPTraceMethode traceMethode)
        {
            if (traceMethode == null)
                throw new VPTranslationException(Resources.getStr("Attempt to invoke null trace delegate"));
            // Pushed before the delegate runs, so AnnounceError calls inside it see this
            // translator on top.
            TranslationStack.Push(translator);
            // Start is the current builder length. Positions only hold while the same builder is
            // in use, and TranslatePage replaces it per page when output is buffered.
            translator.Mark = new VPTranslationMark(Translator.TranslationLength());
            traceMethode();
            Stop(translator);
        }

        /// <summary>
        /// Bind a trace component to this tracer and let it translate
        /// </summary>
        /// <param name="translator">Trace component</param>
        /// <param name="comp">Component to translate</param>
        /// <returns>TRUE if the translation produced code</returns>
        public bool Invoke(VPNestedTranslator translator, VPComponent comp)
        {
            // Binds before translating, since nested translators throw when either is null.
            translator.Tracer = this;
            translator.Translator = Translator;
            return translator.Translate(comp);
        }

        /// <summary>
        /// Mark the current translation root as defective
        /// </summary>
        public void AnnounceError()
        {
            // Requires a running nested translator, because Peek throws on an empty stack. This
            // only works beneath a function or special form. The marked component's error is
            // recorded when that translator stops.
            errorRoot = TranslationStack.Peek().Comp;
        }

        /// <summary>
        /// Store the error of the current translation root
        /// </summary>
        public void TraceError()
        {
            // Translators that push and stop while the mark is set have a different Comp and pass
            // over it. The error is recorded once, by the marked translator, with its full code
            // text.
            if (TranslationStack.Peek().Comp != errorRoot)
                return;
            // At most max_tracebacks (20) errors are stored. Further ones only set the overflow
            // flag, and errorRoot stays set.
            if (ErrorQueue.Count >= max_tracebacks)
            {
                overflow = true;
                return;
            }
            VPNestedTranslator top = TranslationStack.Peek();
            // The code text comes from the mark just completed in Stop, so this must run after the
            // mark length is set.
            VPTranslationError error = new VPTranslationError(top.Comp, top.GetTranslation(), Translator.Line);
            errorRoot = null;
            ErrorQueue.Enqueue(error);
        }

        /// <summary>
        /// Print all traced errors
        /// </summary>
        /// <returns>Text listing the traced errors</returns>
        public string PrintErrorStack()
        {
            StringBuilder text = new StringBuilder("Overflow: " + overflow);
            text.Append(" | Number of traced errors: " + ErrorQueue.Count + "\r\n");
            foreach (VPTranslationError error in ErrorQueue)
            {
                text.Append("[" + error.Comp.Text + "] " + String.Format(
                    Resources.getStr("{0} [@{1}]:: Incomplete {2} in line {3:d}\r\n"),
                    error.Code,
                    error.Comp.Scope,
                    error.Comp.Logic is VPFunction ? Resources.getStr("Function") : Resources.getStr("Special-Form"),
                    error.Line));
            }
            return text.ToString();
        }

        /// <summary>
        /// Report the traced errors on an info panel
        /// </summary>
        /// <param name="panel">Panel to report on</param>
        public void CheckErrors(VPInfoPanel panel)
        {
            // Reports valid code only when the queue is empty.
            if (ErrorQueue.Count == 0)
                panel.Report(VPInfoMode.TRACER, Resources.getStr("Valid Code"), true);
            else
                panel.Report(VPInfoMode.TRACER, Translator.Tracer.PrintErrorStack(), true);
        }

        /// <summary>
        /// Check if errors have been traced
        /// </summary>
        /// <returns>TRUE if the code is defective</returns>
        public bool IsDefectiveCode()
        {
            return ErrorQueue.Count > 0;
        }

        /// <summary>
        /// Stack of running trace components
        /// </summary>
        public Stack<VPNestedTranslator> TranslationStack
        {
            get { return translationStack; }
        }

        /// <summary>
        /// Traced errors
        /// </summary>
        public Queue<VPTranslationError> ErrorQueue
        {
            get { return errorQueue; }
        }
    }
}
