// Stand-in for the service runtime's serializer hook (Relativity.Kepler.Serialization): a type
// that implements IModelSerializer<T> in a contract's assembly shapes how T goes over the wire.
namespace Relativity.Kepler.Serialization
{
	public interface IModelSerializer<T>
	{
		/// <summary>Returns the object that is written to the wire in place of the model.</summary>
		object TransformForSerialize(T model);

		/// <summary>Builds the model from the wire data (an ExpandoObject).</summary>
		T TransformForDeserialize(object data);
	}
}
