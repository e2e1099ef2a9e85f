/*
 * Drives the signed-in app through DeviceSession text commands such as tap, toggle, answer,
 * network and background. It checks the results in three places: the screen dump, the device's
 * Downloads folder and the preferences JSON file. Do starts the app if needed and sends each line,
 * expanding command arrays in order. Downloaded polls the folder until it reaches the expected
 * state. Many tests first flag project 24002 offline while the network is off, so a later network
 * or app-state change decides when its file arrives.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;
using ValriVio.Tests.Device;
using Xunit;

namespace ValriVio.Tests;

/// <summary>Jobs 2-4 and 33-37: settings, offline sync, background work, daily re-check.</summary>
public class SettingsSyncTests
{
    // Project 24002 (one file) marked offline while the network is off: nothing is downloaded yet.
    static readonly string[] FlagOffline = { "tap 24002", "network off", "tap icon f019" }, ToSettings = { "tap up", "tap menu", "tap Settings" };
    /// <summary>
    /// Doc is the file expected in Downloads after project 24002 syncs; Failed is the message shown
    /// when a sync runs without a network.
    /// </summary>
    const string Doc = "Offerte Turnhalle.txt", Failed = "synchronization failed: No network";

    /// <summary>
    /// The session is only prepared with the login and domain here; the app starts on the first Do
    /// or Start.
    /// </summary>
    static DeviceSession SignedIn() => new DeviceSession().SignedInAs("amuster", "MUSTERBAU");

    // Starts the app first if it has not started.
    static void Do(DeviceSession d, params object[] lines)
    {
        if (d.Screen == null) d.Start();
        // Each argument is either one command or a string[] of commands sent in sequence, so
        // FlagOffline and ToSettings can be mixed with single lines.
        foreach (var line in lines.SelectMany(l => l as string[] ?? new[] { (string)l }))
            d.Send(line);
    }

    // The device's downloads hold the file (or not), waiting up to 10 s for it.
    static void Downloaded(DeviceSession d, string name, bool expected = true)
    {
        var folder = Path.Combine(d.DataFolder, "files", "Downloads");
        // Any file anywhere under the Downloads tree whose path ends with the name counts.
        bool Has() => Directory.Exists(folder) && Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories).Any(f => f.EndsWith(name));
        // Checks every 100 ms until the state matches or 10 s pass, then asserts once more. With
        // expected false this passes as soon as the file is absent, so it only shows the file has
        // not arrived yet.
        for (var end = DateTime.UtcNow.AddSeconds(10); Has() != expected && DateTime.UtcNow < end;) Thread.Sleep(100);
        Assert.Equal(expected, Has());
    }

    static string PrefsFile(DeviceSession d) => Path.Combine(d.DataFolder, ".local", "share", "shared_prefs", "default.json");
    static JsonNode Prefs(DeviceSession d) => JsonNode.Parse(File.ReadAllText(PrefsFile(d)));
    /// <summary>
    /// Returns the text of the Entry that follows a label in the screen dump; for example,
    /// "Version\" [5] Entry text=\"1.0\"" gives "1.0", and a missing match gives an empty string.
    /// </summary>
    static string Field(DeviceSession d, string label) => Regex.Match(d.Screen, label + "\"\\s*\\[\\d+\\] Entry text=\"([^\"]*)\"").Groups[1].Value;

    [Fact]
    public void Settings_ShowsVersionDomainCounts()
    {
        using var d = SignedIn();
        Do(d, "tap 24002", "tap icon f019", ToSettings);
        Assert.Contains("Label \"MUSTERBAU", d.Screen);
        // The three fields are joined with spaces: version 1.0, one saved record and no unsynced
        // changes.
        Assert.Equal("1.0 1 0", Field(d, "Version") + " " + Field(d, "Saved records") + " " + Field(d, "Unsynced changes"));
    }

    [Fact]
    public void SyncNow_FailsOffline_CancelCloses_TryAgainSyncs()
    {
        using var d = SignedIn();
        Do(d, FlagOffline, ToSettings, "tap Sync now");
        d.Wait(Failed);
        Do(d, "tap icon f00d");
        Assert.DoesNotContain("OfflineCacheSyncPage", d.Screen);
        // Switching Wi-Fi on does not retry by itself; the failure stays on screen until Try again
        // is tapped.
        Do(d, "tap Sync now", "network wifi");
        Assert.Contains(Failed, d.Screen);
        Do(d, "tap Try again");
        Assert.DoesNotContain("OfflineCacheSyncPage", d.Screen);
        Downloaded(d, Doc);
    }

    [Fact]
    public void WifiOnly_StoredAndRespected()
    {
        using var d = SignedIn();
        Do(d, "tap menu", "tap Settings");
        // Toggles the first CheckBox shown as off, using the index read from the screen; the next
        // line checks that this stored the Wi-Fi-only preference.
        Do(d, "toggle " + Regex.Match(d.Screen, @"\[(\d+)\] CheckBox off").Groups[1].Value);
        Assert.True((bool)Prefs(d)["ValriVio.v1.IsOfflineSyncOnWifiOnly"]);
        Do(d, "tap menu", "tap Projects", FlagOffline, "network cellular");
        // On a cellular network the file must stay absent; switching to Wi-Fi then brings it.
        Downloaded(d, Doc, false);
        Do(d, "network wifi");
        Downloaded(d, Doc);
    }

    [Fact]
    public void ClearCache_AsksThenRemovesFiles()
    {
        using var d = SignedIn();
        // Cancel on the confirmation must keep the downloaded file.
        Do(d, "tap 24002", "tap icon f019", ToSettings, "tap Clear downloaded files", "answer Cancel");
        Downloaded(d, Doc);
        Do(d, "tap Clear downloaded files");
        Assert.Contains("dialog: confirm \"Clear downloaded files\"", d.Screen);
        Do(d, "answer Clear");
        Downloaded(d, Doc, false);
    }

    [Fact]
    public void LogOut_OffersUploadSyncFirst_ThenClearsSignIn()
    {
        using var d = SignedIn();
        // Deleting an item while offline leaves an unsynced change, which is why Log out first
        // offers to sync.
        Do(d, "tap 24002", "tap icon f07c", "network off", "tap icon f142", "tap Delete", "answer Delete", ToSettings, "tap Log out");
        Do(d, "answer Sync now");
        d.Wait(Failed);
        // After the sync fails, "Log out anyway" signs out and stores an empty UserId.
        Do(d, "tap icon f00d", "tap Log out", "answer Log out anyway");
        Assert.Contains("page: LoginPage", d.Screen);
        Assert.Equal("", (string)Prefs(d)["ValriVio.v1.UserId"]);
    }

    [Fact]
    public void WorkSyncsWithNotification_LogOutCancelsIt()
    {
        using var d = SignedIn();
        Do(d, FlagOffline, "background", "network wifi");
        Downloaded(d, Doc, false);
        // The work command lists what ran in the background: the sync worker succeeded and then
        // posted a notification on the azure_sync channel.
        Assert.Matches(@"work: ApiCacheSyncWorker: Success\s+work: notification \[azure_sync\]", d.Send("work"));
        Downloaded(d, Doc);
        Do(d, "foreground", ToSettings, "tap Log out");
        // Logging out leaves no background work scheduled.
        Assert.Contains("work: nothing scheduled", d.Send("work"));
    }

    [Fact]
    public void AutoSync_OnResumeAndOnStart()
    {
        using var d = SignedIn();
        Do(d, "tap 24001", "tap up", FlagOffline, "background", "network wifi");
        Downloaded(d, Doc, false);
        Do(d, "foreground");
        Downloaded(d, Doc);
        // The second round flags 24001 offline without a network and goes back twice before Wi-Fi
        // returns; its file arrives only at the next foreground.
        Do(d, "network off", "tap up", "tap 24001", "tap icon f019", "back", "back", "network wifi");
        Downloaded(d, "Baubeschrieb.pdf", false);
        Do(d, "foreground");
        Downloaded(d, "Baubeschrieb.pdf");
    }

    [Fact]
    public void DailyRecheck_LicenceRefused_SignsOut()
    {
        using var d = SignedIn();
        var prefs = Prefs(d);
        // The stored tick count is set to two days ago so the next start runs the credential
        // check; the backend refuses the licence and the app ends on LoginPage.
        prefs["v1.LastCredentialsCheckUtc"] = DateTime.UtcNow.AddDays(-2).Ticks;
        File.WriteAllText(PrefsFile(d), prefs.ToJsonString());
        // With no lines, Do only starts the app.
        Do(d);
        Assert.Contains("page: LoginPage", d.Wait("Your account has no valid license for this app."));
    }
}
