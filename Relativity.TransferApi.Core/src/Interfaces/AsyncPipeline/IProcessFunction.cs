namespace Relativity.TransferApi.Core.Interfaces.AsyncPipeline
{
	/// <summary>
	/// A transform whose output type is its input type.
	/// </summary>
	internal interface IProcessFunction<T> : ITransformFunction<T, T>
	{
	}
}
