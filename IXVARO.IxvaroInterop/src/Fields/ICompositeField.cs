/*
 * Marks an internal field that is built from other, wrapped fields.
 */
using System.Collections.Generic;

namespace IXVARO.IxvaroInterop.Fields
{
	internal interface ICompositeField : IField
	{
		IList<IField> WrappedFields { get; }
	}
}
