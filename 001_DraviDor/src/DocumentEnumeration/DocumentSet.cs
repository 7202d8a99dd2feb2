/*
 * Copies a document sequence into a private list at construction, so later changes to the source
 * collection are not seen, and enumerates that list.
 */
using System.Collections;
using System.Collections.Generic;
using Ionic.Zip;

namespace DraviDor.DocumentEnumeration
{
	public class DocumentSet : IEnumerable<Document>
	{
		List<Document> documents;

		public DocumentSet(IEnumerable<Document> documents)
		{
			this.documents = new List<Document>(documents);
		}

		public IEnumerator<Document> GetEnumerator()
		{
			return this.documents.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.documents.GetEnumerator();
		}
	}
}
