/*
 * Stores custodians and looks them up by id or name; CustodianManager treats a null lookup result
 * as not found.
 */
using System.Collections.Generic;
using IXVARO.IxvaroInterop.Custodians;

namespace IXVARO.IxvaroInterop.Repositories
{
	public interface ICustodianRepository
	{
		Custodian Create(string name, string description = "");

		IList<Custodian> GetAllCustodians();

		Custodian Get(int id);

		Custodian Get(string name);
	}
}
