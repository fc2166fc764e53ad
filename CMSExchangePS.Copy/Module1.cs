/// <summary>
/// Settings shared by the module. A nonzero debugMode makes each CMSExchangePS command print its
/// "[CMSExchangePS] ..." trace line.
/// </summary>
static class Module1
{
	public static int debugMode;
}
