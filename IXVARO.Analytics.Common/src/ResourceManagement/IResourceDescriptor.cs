/*
 * Declares a resource's names and full path, and a GetString method.
 */
namespace IXVARO.Analytics.Common.ResourceManagement
{
    public interface IResourceDescriptor
    {
        string Name { get; }
        string ShortName { get; }
        string FullPath { get; }

        string GetString();
    }
}
