namespace FollowerCore
{
    /// <summary>
    /// Mutable record for one interface language. Nothing is validated, so any field may hold null
    /// or an empty string and is returned exactly as stored.
    /// </summary>
    public class LocaleInfo
    {
        private string _localeName;
        private string _mappedLocaleName;
        private string _description;
        private string _translation;
        private string _helpFileName;

        /// <summary>
        /// Arguments are positional strings, so callers must pass the mapped culture name second
        /// and the description third; swapping them compiles without error.
        /// </summary>
        public LocaleInfo(string localeName, string mappedLocaleName, string description, string translation, string helpFileName)
        {
            _localeName = localeName;
            _description = description;
            _mappedLocaleName = mappedLocaleName;
            _translation = translation;
            _helpFileName = helpFileName;
        }

        /// <summary>
        /// Gets and sets the LocaleName attribute.
        /// </summary>
        public string LocaleName
        {
            get { return _localeName; }
            set { _localeName = value; }
        }

        /// <summary>
        /// Gets and sets the MappedLocaleName attribute.
        /// </summary>
        public string MappedLocaleName
        {
            get { return _mappedLocaleName; }
            set { _mappedLocaleName = value; }
        }

        /// <summary>
        /// Gets and sets the Description attribute.
        /// </summary>
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        /// <summary>
        /// Gets and sets the Translation attribute.
        /// </summary>
        public string Translation
        {
            get { return _translation; }
            set { _translation = value; }
        }

        /// <summary>
        /// Gets and sets the HelpFileName attribute.
        /// </summary>
        public string HelpFileName
        {
            get { return _helpFileName; }
            set { _helpFileName = value; }
        }
    }
}
