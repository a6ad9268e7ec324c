/*
 * Exception the repository client throws for its own failure cases.
 */
namespace dalneRel
{
	public class DalneRelException : Exception
	{
		public DalneRelException(string message) : base(message) { }
	}
}
