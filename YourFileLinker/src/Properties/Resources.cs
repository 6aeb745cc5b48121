namespace YourFileLinker.Properties
{
	/// <summary>
	/// Resources.resx の画像を取り出す
	/// </summary>
	internal class Resources
	{
		internal static System.Drawing.Bitmap Help
		{
			get
			{
				// A new ResourceManager is built on every get, and nothing is cached between
				// calls.
				System.Resources.ResourceManager rm = new System.Resources.ResourceManager("YourFileLinker.Properties.Resources", typeof(Resources).Assembly);
				return (System.Drawing.Bitmap)rm.GetObject("Help");
			}
		}
	}
}
