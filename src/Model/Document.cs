using System;
using System.Collections.Generic;

namespace Cybevex.Model
{
    /// <summary>
    /// A document generated for a job.
    /// </summary>
    public class Document
    {
        public Guid DocumentId { get; set; }

        /// <summary>
        /// The project document it was generated from.
        /// </summary>
        public Guid ProjectDocumentGuid { get; set; }

        public string DisplayName { get; set; }

        /// <summary>
        /// The extension with its dot, such as ".docx".
        /// </summary>
        public string Extension { get; set; }
    }

    public class DocumentCollection : List<Document>
    {
    }
}
