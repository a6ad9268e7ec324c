/*
 * Lists the license protection schemes, with Unknown as the default zero value.
 */
namespace Calsaria.Support.Licence
{
	public enum ProtectionType
	{
		Unknown,
		DinkeyDonglePro,
		CopyMinder,
	}
}
