/*
 * Stores an upgrade's id and bought flag, as Stats saves them.
 */
namespace Core
{
	class Upgrade
	{
		int id;
		bool bought;

		public int Id { get { return id; } set { id = value; } }
		public bool Bought { get { return bought; } set { bought = value; } }

		public Upgrade()
		{}
	}
}
