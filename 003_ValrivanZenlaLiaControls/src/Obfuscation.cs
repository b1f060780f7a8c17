namespace Valrivan.ZenlaLia.Controls
{
	/// <summary>
	/// 混淆器编译
	/// </summary>
	public class Obfuscation
	{
	}
}
