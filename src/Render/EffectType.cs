namespace thaums.Render
{
	/// <summary>
	/// Shader selector values. The pulse effect on platforms presumably reads 0.2.
	/// </summary>
	static class EffectType
	{
		public static readonly float None = 0f;
		public static readonly float OpaqueTint = 0.1f;
		public static readonly float Pulse = 0.2f;
	}
}
