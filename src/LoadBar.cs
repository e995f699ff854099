namespace Elrivia.Campfire;

// The loading bar and the picture behind it are blocked: the size limit leaves no room for them.
internal static class LoadBar
{
	internal static void Tick() { }
	internal static void Unload() { }
}

internal static class LoadingArt
{
	internal static void Unload() { }
}
