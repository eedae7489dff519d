// Stand-in for the service runtime's contract attributes (Relativity.Kepler.Services): the name
// of the web service an interface is published as, and who may call it.
using System;

namespace Relativity.Kepler.Services
{
	public enum Audience
	{
		Public,
		Private
	}

	[AttributeUsage(AttributeTargets.Interface, Inherited = false)]
	public sealed class WebServiceAttribute : Attribute
	{
		public WebServiceAttribute(string name)
		{
			Name = name;
		}

		public string Name { get; }
	}

	[AttributeUsage(AttributeTargets.Interface, Inherited = false)]
	public sealed class ServiceAudienceAttribute : Attribute
	{
		public ServiceAudienceAttribute(Audience audience)
		{
			Audience = audience;
		}

		public Audience Audience { get; }
	}
}
