/*
 * Keeps a custodian's phone numbers as one semicolon-separated string, merging each later batch so
 * that numbers with the same digits appear only once.
 */
using IXVARO.EdaData;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXVARO.Eda.Models.ImportSets;

public class ImportCustodian
{
	public int Id { get; set; }

	public string Name { get; set; }

	public string UfdrPhoneNumbers { get; private set; } = string.Empty;

	public void AddUfdrPhoneNumbers(string phoneNumbers)
	{
		if (string.IsNullOrEmpty(phoneNumbers))
		{
			return;
		}

		if (string.IsNullOrEmpty(this.UfdrPhoneNumbers))
		{
			this.UfdrPhoneNumbers = phoneNumbers;
		}
		else
		{
			this.UfdrPhoneNumbers = this.GetUniqueNumbers(phoneNumbers);
		}
	}

	/// <summary>
	/// New entries come before stored ones, and the first entry for each digits-only key wins. For
	/// example, stored "1555" plus new "+1 555;999" gives "+1 555;999".
	/// </summary>
	private string GetUniqueNumbers(string phoneNumbers)
	{
		var numbers = phoneNumbers.Split(';')
			.Concat(this.UfdrPhoneNumbers.Split(';'));

		HashSet<string> seen = new HashSet<string>();

		var uniqueNumbers = numbers.Where(n => seen.Add(new string(n.Where(c => char.IsDigit(c)).ToArray())));

		return String.Join(";", uniqueNumbers);
	}
}
