/*
 * Presents documents that arrive in batches as one flat sequence, yielding every document of each
 * list in turn on each enumeration.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace IXVARO.IxvaroInterop.Document
{
	internal class BatchedDocumentRetriever : IEnumerable<ConcreteIxvaroDocument>, IEnumerable
	{
		private readonly IDocumentBatchRetriever _retriever;

		public BatchedDocumentRetriever(IDocumentBatchRetriever retriever)
		{
			if (retriever == null)
			{
				throw new ArgumentNullException("retriever");
			}
			_retriever = retriever;
		}

		public IEnumerator<ConcreteIxvaroDocument> GetEnumerator()
		{
			// SelectMany is lazy, so the next batch is requested from the retriever only after the
			// current list has been fully consumed.
			return _retriever.SelectMany((IList<ConcreteIxvaroDocument> x) => x).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
