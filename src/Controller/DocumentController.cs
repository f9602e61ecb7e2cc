using System;
using System.Collections.Generic;
using Cybevex.Model;

namespace Cybevex.Controller
{
    /// <summary>
    /// Keeps the documents that the host generated for each job, in memory.
    /// </summary>
    public static class DocumentController
    {
        private static Dictionary<Guid, DocumentCollection> m_Documents = new Dictionary<Guid, DocumentCollection>();
        private static Dictionary<Guid, byte[]> m_Binaries = new Dictionary<Guid, byte[]>();

        /// <summary>
        /// Stores a generated document of a job with its file content.
        /// </summary>
        public static void StoreDocument(Guid jobId, Document document, byte[] binary)
        {
            lock (m_Documents)
            {
                if (!m_Documents.ContainsKey(jobId))
                {
                    m_Documents.Add(jobId, new DocumentCollection());
                }
                m_Documents[jobId].Add(document);
                m_Binaries[document.DocumentId] = binary;
            }
        }

        /// <summary>
        /// Returns the documents of a job; none when the job has stored none.
        /// </summary>
        public static DocumentCollection GetDocumentsByJobId(Guid jobId, Guid userGuid)
        {
            lock (m_Documents)
            {
                DocumentCollection documents = new DocumentCollection();
                if (m_Documents.ContainsKey(jobId))
                {
                    documents.AddRange(m_Documents[jobId]);
                }
                return documents;
            }
        }

        /// <summary>
        /// Returns the file content of a stored document.
        /// </summary>
        public static byte[] GetBinary(Guid userGuid, Guid documentId, string extension, Guid jobId)
        {
            lock (m_Documents)
            {
                byte[] binary;
                if (!m_Binaries.TryGetValue(documentId, out binary))
                {
                    throw new ApplicationException("Document '" + documentId + "' was not found.");
                }
                return binary;
            }
        }
    }
}
