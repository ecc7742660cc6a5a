/*
 * Defines three login kinds, numbered from zero in the declared order because no explicit values
 * are given.
 */
namespace Daltetec.Pelriro.Sys.Login.Common
{
	public enum LoginType
	{
		Banking,
		Akte,
		MMC
	}
}
