using System.Collections.Generic;
using Microsoft.Xna.Framework;
using thaums.Action;
using thaums.Entities;

namespace thaums {
	/// <summary>
	/// Records the existence of opposing factions and holds controller and identity information for each.
	/// </summary>
	internal class Team {
		public string Name { get; }
		public PlayerIndex? Controller { get; }
		public List<IActive> Children { get; }

		/// <summary>
		/// In order of controller precedence, starting with `PlayerIndex.One`.
		/// </summary>
		public static Cabal[] Templates = new Cabal[] {
			new Cabal(){ Name = "Complacency of the Learned", Members = new [] { "Zazzerpan", "Calmasis", "Frigglish", "Smarny", "Ockite", "Gastrell" } },
			new Cabal(){ Name = "The Istari", Members = new [] { "Saruman", "Gandalf", "Radagast", "Alatar", "Pallando" } },
			new Cabal(){ Name = "Hogwarts", Members = new [] { "Potter", "Malfoy", "Weasley", "Granger", "Riddle" } },
			new Cabal(){ Name = "Daughters of Chaos", Members = new [] { "Quelaag", "Quelana", "Quelaan" } }
		};

		/// <summary>
		/// Draft a list of members.
		/// </summary>
		public Team(Cabal template, int tex, PlayerIndex? controller) {
			Name = template.Name;
			Controller = controller;

			// A shuffle before taking the first three gives a random draft without repeats, as
			// long as member names are distinct.
			IList<string> members = RNG.Shuffle(template.Members);
			Children = new List<IActive>();
			Children.Add(new Wizard(this, members[0], tex));
			Children.Add(new Wizard(this, members[1], tex));
			Children.Add(new Wizard(this, members[2], tex));
		}

		public class Cabal {
			public string Name;
			public string[] Members;
		}
	}
}
