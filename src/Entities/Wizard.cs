/*
 * Playable character sprite carrying a team, a display name, and mass and friction values for
 * physics. Its display list turns the sprite to face horizontal motion, then adds the name above
 * its head, drawn a second time offset one unit right and down while the wizard is active.
 */
using thaums.Action;
using thaums.Physics;
using thaums.Render;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using System.Collections.Generic;

namespace thaums.Entities
{
	class Wizard : Sprite, IPhysical, IActive
	{
		public Wizard(Team team, string name, int texture)
		: base(texture) {
			this.Team = team;
			this.Title = name;
			// Title widths are measured once at two sizes so labels can be centered each frame
			// without remeasuring.
			this.TitleSize12 = Content.Fonts.Data[Content.Fonts.Choco12].MeasureString(name);
			this.TitleSize18 = Content.Fonts.Data[Content.Fonts.Choco18].MeasureString(name);
		}

		public override bool IsCharacter => true;
		public override bool CollidesWithTerrain => true;
		public float Mass => 600;
		public float Friction => 900;

		public bool IsActive { get; set; }
		public bool IsDead { get; set; }
		public Team Team { get; }
		public string Title { get; }
		public Vector2 TitleSize12 { get; }
		public Vector2 TitleSize18 { get; }

		public override IEnumerable<DisplayCommand> GetDisplayList() {

			// Between -10 and 10 horizontal speed the facing is kept, so Flipped means the wizard
			// was last moving right.
			if (Velocity.X < -10 && Flipped) {
				Flipped = false;
			}
			else if (Velocity.X > 10 && !Flipped) {
				Flipped = true;
			}

			foreach (var command in base.GetDisplayList()) {
				yield return command;
			}
			yield return DisplayCommand.WorldText(Content.Fonts.Choco12, Title, new Vector2(Size.X / 2 - TitleSize12.X / 2, -TitleSize12.Y));

			if (IsActive) {
				yield return DisplayCommand.WorldText(Content.Fonts.Choco12, Title, new Vector2(Size.X / 2 - TitleSize12.X / 2 + 1, 1 - TitleSize12.Y));
			}
		}

		public override string ToString() => $"Wizard('{Title}')";
	}
}
