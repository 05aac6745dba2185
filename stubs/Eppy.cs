// Stand-in for the small Eppy library (see README.md).
namespace Eppy
{
	public class Tuple<T1, T2> : System.Tuple<T1, T2>
	{
		public Tuple(T1 item1, T2 item2) : base(item1, item2)
		{
		}
	}

	public static class Tuple
	{
		public static Tuple<T1, T2> Create<T1, T2>(T1 item1, T2 item2) => new Tuple<T1, T2>(item1, item2);
	}
}
