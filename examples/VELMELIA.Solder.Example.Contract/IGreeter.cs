// The plug-in contract of the 028 example: host and plug-in both compile against it, and the
// plug-in domain finds it in a lookup directory.
namespace Greeting
{
    public interface IGreeter
    {
        string Greet(string name);

        string DomainName { get; }
    }
}
