using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Internal;
using Module = DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Module;

namespace DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Editor
{
    /// <summary>Represents a rapid declaration</summary>
    public class RapidDecleration
    {
        #region Fields

        private Module _module;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Creates a new instance of the <see cref="RapidDecleration"/> class.
        /// </summary>
        public RapidDecleration()
        {
        }

        /// <summary>
        /// Creates a new instance of the <see cref="RapidDecleration"/> class.
        /// </summary>
        /// <param name="module">
        /// Module.
        /// </param>
        public RapidDecleration(Module module)
        {
            _module = module;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the current Module
        /// </summary>
        public Module Module
        {
            get
            {
                return _module;
            }
        }

        #endregion Properties

        #region Public methods

        /// <summary>
        /// Sets the Module for the Rapid Declaration.
        /// </summary>
        /// <param name="module">
        /// The current rapid module.
        /// </param>
        public void SetModule(Module module)
        {
            _module = module;
        }

        /// <summary>
        /// Generates the Data Template for the current datatype.
        /// </summary>
        /// <param name="dataType">
        /// Current datatype.
        /// </param>
        /// <returns>
        /// Returns a <see cref="DataTemplate"/>.
        /// </returns>
        public DataTemplate GenerateDataTemplate(string dataType)
        {
            return GenerateDataTemplate(dataType, this.Module);
        }

        /// <summary>
        /// Generates the Data Template from a specific Module with 
        /// the selected Datatype
        /// </summary>
        /// <param name="dataType">
        /// Selected datatype.
        /// </param>
        /// <param name="module">
        /// The specific module.
        /// </param>
        /// <returns>
        /// Returns a <see cref="DataTemplate"/> from the selected module.
        /// </returns>
        public DataTemplate GenerateDataTemplate(string dataType, Module module)
        {
            if (module == null)
            {
                throw new System.Exception("module == null");
            }
            // Throws if the module has no declaration range for its own symbol. The template is
            // generated at the end of the first range returned.
            TextRange[] textRanges = module.GetSymbolDecl(module.RobSymbol.Url);
            return module.GenerateDataTemplate(dataType, textRanges[0].End);
        }

        /// <summary>
        /// Inserts Data for the current Datatype.
        /// </summary>
        /// <param name="template">
        /// The selected datatype.
        /// </param>
        /// <returns>Returns a <see cref="uint"/>.</returns>
        public uint Insert(DataTemplate template)
        {
            return Insert(template, this.Module);
        }

        /// <summary>
        /// Inserts data from a selected module.
        /// </summary>
        /// <param name="template">
        /// The selected datatype.
        /// </param>
        /// <param name="module">
        /// The selected Module.
        /// </param>
        /// <returns>Returns a <see cref="uint"/>.</returns>
        public uint Insert(DataTemplate template, Module module)
        {
            // Returned without touching the module when either argument is null. Callers see this
            // value in place of an RsiErrCodes result.
            if (template == null || module == null)
                return 294918u;

            // The declaration is placed before the first data declaration range in the module. An
            // empty result throws IndexOutOfRangeException.
            TextRange[] textRanges = module.GetRapidObjectListExt(module.RobSymbol.Url, ObjectListType.DATA_DECL);
            ulong cc;
            return InsertDataDecl(module, textRanges[0], template.ToString(), out cc);
        }

        /// <summary>
        /// DataDecleration structured as a string.
        /// !!Do not remove ";" at the end!!
        /// </summary>
        /// <param name="module">
        /// Module.
        /// </param>
        /// <param name="textRange">
        /// Specifies the text range to insert.
        /// </param>
        /// <param name="value">
        /// The inserting value as string with new lines.
        /// </param>
        /// <returns>
        /// Returns a <see cref="uint"/>
        /// </returns>
        internal uint InsertDataDecl(Module module, TextRange textRange, string value, out ulong cc)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // Starts the declaration on a new line, indented by three spaces.
            sb.Append("\r\n   ");
            sb.Append(value);
            // The template text carries no statement terminator, so without this semicolon the
            // inserted declaration would not be a complete RAPID statement.
            sb.Append(";"); // don't remove !!

            // The insert result code is passed back unchanged, and cc is handed to the caller.
            return module.Insert(RobReplaceMode.ROB_REPLACE_MODE_INSERT_PRE, textRange, sb.ToString(), RobQueryMode.ROB_QUERY_MODE_DEFAULT, out cc);
        }

        #endregion Public methods
    }
}
