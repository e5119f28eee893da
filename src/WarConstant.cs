/// <summary>
/// Effect levels of the war's particles.
/// </summary>
public class WarConstant
{
	public const int EFFECT_LEVEL_1 = 1;
	public const int EFFECT_LEVEL_2 = 2;
}
