using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace Elrivia.Campfire;

// RememberPasswords: a password that got in is kept per server, encrypted in Valheim's prefs, and
// filled into Valheim's password field when that server asks again.
internal static class Passwords
{
    static bool _asked;

    internal static void Tick()
    {
        var f = FejdStartup.instance;
        bool asking = f != null && f.m_passwordDialog.activeSelf;
        if (f != null && asking != _asked && Plugin.RememberPasswords.Value)
        {
            string key = "campfire.password." + f.m_joinAddress, stored = PlayerPrefs.GetString(key, "");
            if (asking && stored != "") f.m_passwordInput.text = Crypt(stored, false);
            else if (!asking && f.m_connected) PlayerPrefs.SetString(key, Crypt(f.m_passwordInput.text, true));
        }
        _asked = asking;
    }

    // AES with a key from this machine and user; an encrypted value carries its own fresh IV in front.
    static string Crypt(string text, bool encrypt)
    {
        using var aes = Aes.Create();
        aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
        if (encrypt) return Convert.ToBase64String([.. aes.IV, .. aes.EncryptCbc(Encoding.UTF8.GetBytes(text), aes.IV)]);
        byte[] data = Convert.FromBase64String(text);
        return Encoding.UTF8.GetString(aes.DecryptCbc(data[16..], data[..16]));
    }
}

// The plugin's own prompt, on its own canvas over Valheim's password dialog; Valheim does the joining.
internal static class PasswordPrompt
{
    static GameObject _root;

    internal static void Tick()
    {
        var f = FejdStartup.instance;
        if (f == null || !f.m_passwordDialog.activeSelf) Unload();
        else if (_root == null)
        {
            _root = CampfireUi.RootCanvas(null, "campfire.password", 50).gameObject;
            var (win, field) = CampfireUi.Ask(_root.transform, "Server password", f.m_joinAddress, f.m_passwordInput.text, f.OnPasswordCancel);
            win.Buttons("Cancel", "Join", () => { f.m_passwordInput.text = field.text; f.OnPasswordEnter(); }, true, null, null);
        }
    }

    internal static void Unload()
    {
        if (_root != null) UnityEngine.Object.Destroy(_root);
    }
}
