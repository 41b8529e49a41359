using Microsoft.Xna.Framework;

namespace thaums.Render {

	/// <summary>
	/// Flags for the special effect to render model geometry with.  There should be an accompanying
	/// shader which implements each effect as a switch case.
	/// </summary>
	internal enum EffectType {
		/// <summary>
		/// Stencil of alpha drawn over a solid colour.
		/// </summary>
		OpaqueTint,

		/// <summary>
		/// Highlights with a rippling white border.
		/// </summary>
		Pulse,
	}


	/// <summary>
	/// Flags a render item as requiring special processing by a shader to be rendered correctly.
	/// Because this engine uses key-sorted deferred render queues, we have a 32-bit unsigned integer
	/// key at our disposal for determining state change order.  However, <see cref="EffectType" />
	/// need to take only bits 24-31, specifying a maximum 255 effects.  The remaining 24 bits
	/// are mapped onto an rgb colour value which is either sent by the shader separately as stand-alone
	/// information or an argument for the effect.
	/// </summary>
	internal struct ShaderEffect {
		/// <summary>
		/// Bits 24-31 hold the effect type and bits 0-23 hold the colour, laid out as a packed
		/// Color with the effect in alpha.
		/// </summary>
		public uint PackedValue;

		public ShaderEffect(uint packedValue) {
			PackedValue = packedValue;
		}

		/// <summary>
		/// Fully opaquely renders a sprite stencil as a single colour.
		/// </summary>
		/// <param name="rgb">Expected range for each component is [0, 1].</param>
		public static ShaderEffect OpaqueTint(Color rgb) {
			Vector3 normal = rgb.ToVector3();
			// The effect number rides in the alpha byte, so alpha can't carry transparency here;
			// for example OpaqueTint is 0 and Pulse is 1.
			Color combine = new Color(normal.X, normal.Y, normal.Z, (byte) EffectType.OpaqueTint);
			return new ShaderEffect(combine.PackedValue);
		}

		/// <summary>
		/// Render as normal, but overlay a white ripple animation.
		/// </summary>
		public static ShaderEffect Pulse() {
			Color combine = new Color(255, 255, 255, (int) EffectType.Pulse);
			return new ShaderEffect(combine.PackedValue);
		}

		/// <summary>
		/// The default value packs to zero, which matches OpaqueTint with black, so None can only
		/// be told apart by context.
		/// </summary>
		public static readonly ShaderEffect None = new ShaderEffect();

		public static implicit operator Color(ShaderEffect effect) {
			return new Color(effect.PackedValue);
		}

	}
}
