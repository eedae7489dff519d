/*
 * Attribute that stores a RelativeToLocations value given at construction and exposed through
 * RelativeTo.
 */
namespace IXVARO.EdaCommon.Util;

using System;

public class RelativeToAttribute : Attribute
{
	public RelativeToAttribute(RelativeToLocations relativeTo)
	{
		this.RelativeTo = relativeTo;
	}

	public RelativeToLocations RelativeTo { get; set; }
}
