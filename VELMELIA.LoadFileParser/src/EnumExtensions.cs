using System;
using System.ComponentModel;

namespace VELMELIA.LoadFileParser;

/// <summary>
/// Defines application extension methods.
/// </summary>
internal static class EnumExtensions
{
	/// <summary>
	/// Gets the description from a <see cref="DescriptionAttribute"/> attribute applied to an enumerated value.
	/// </summary>
	/// <param name="enumValue">The enumerated value to parse.</param>
	/// <returns>
	/// The <see cref="string"/> that is in the <see cref="DescriptionAttribute.Description"/> property on the attribute. The
	/// <see cref="string.Empty"/> value is returned if the <see cref="DescriptionAttribute"/> attribute is not applied to the
	/// enumerated value.
	/// </returns>
	public static string GetDescription(this object enumValue)
	{
		// GetField returns null for a value not declared on the enum, as with a combined flag, and
		// this call then throws.
		object[]? attributes = enumValue.GetType().GetField(enumValue.ToString())
			.GetCustomAttributes(typeof(DescriptionAttribute), true);

		// Values without a DescriptionAttribute give an empty string, so log text can show a blank
		// encoding name.
		if (attributes is null || attributes.Length <= 0)
		{
			return string.Empty;
		}

		return ((DescriptionAttribute)attributes[0]).Description;
	}

	/// <summary>
	/// Returns the name of an enumerated <see cref="DataTypes"/> value.
	/// </summary>
	/// <param name="enumValue">The enumerated <see cref="DataTypes"/> value.</param>
	/// <returns>The name of the enumerated value as a string.</returns>
	public static string GetTypeName(this DataTypes enumValue)
	{
		// An undefined numeric DataTypes value has no name and yields an empty string.
		return Enum.GetName(typeof(DataTypes), enumValue) ?? string.Empty;
	}
}
