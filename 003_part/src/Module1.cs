/// <summary>
/// Settings shared by the module. A nonzero ag makes each CMSExchangePS command print its
/// "[CMSExchangePS] ..." trace line.
/// </summary>
static class Module1
{
	public static int ag;
}
