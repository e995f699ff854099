namespace Elrivia.Campfire;

// Remembered server passwords and the plugin's own prompt are blocked: the size limit leaves no room.
internal static class Passwords
{
	internal static void Tick() { }
}

internal static class PasswordPrompt
{
	internal static void Tick() { }
	internal static void Unload() { }
}
