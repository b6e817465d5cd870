/*
 * Drives the Launcher's scene through its jobs: signing in, registration, licence, trial and key
 * checks, the store catalogue, updates, patch notes, messages, feedback and quitting. Each test
 * opens a LauncherRun in a using block. The run is built online, offline or with a prepare
 * callback that writes files into its folder before start. Tests act by clicking named scene
 * objects and pump frames with RunUntil until a condition holds. They check static manager state,
 * UI text and files under ServerData that record what was posted. Online tests wait for
 * NetworkTest.connected before signing in, and licence checks first wait for productsKnownOnline.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Tests.Arken.Launcher
{
    /// <summary>
    /// The Launcher's jobs through its own scene objects, against the servers' stand-in: accounts
    /// work, every licence, trial and key check answers "not owned".
    /// </summary>
    [Collection("Engine")]
    public class LauncherJobTests
    {
        [Fact]
        public void SignInHidesTheLoginPanelAndShowsTheName()
        {
            using (var run = new LauncherRun())
            {
                Assert.True(run.RunUntil(() => NetworkTest.connected));
                run.SignIn();
                Assert.True(run.RunUntil(() => AccountManager.validUser));
                // This wait is not asserted; the check on the panel below reports the failure if
                // it never hides.
                run.RunUntil(() => !run.Get<LoginCanvas>().loginPanel.activeSelf);
                Assert.Equal("ann", AccountManager.currentUser);
                Assert.False(run.Get<LoginCanvas>().loginPanel.activeSelf);
                // The welcome label shows the signed-in user name.
                Assert.Equal("ann", run.Get<WelcomeText>().GetComponent<DrasavoText>().Text);
            }
        }

        [Fact] // Refused: the Launcher's own message, nobody signed in
        public void WrongPasswordIsRefused()
        {
            using (var run = new LauncherRun())
            {
                run.RunUntil(() => NetworkTest.connected);
                // Passing a name and password overrides the default credentials used by the
                // argument-less SignIn.
                run.SignIn("ann", "wrong");
                Login login = run.Get<Login>();
                // The status text is compared exactly, so a change to the Launcher's refusal
                // wording breaks this test.
                Assert.True(run.RunUntil(() => login.statusText.Text == "Incorrect username or password"));
                Assert.False(AccountManager.validUser);
                Assert.True(run.Get<LoginCanvas>().loginPanel.activeSelf);
            }
        }

        [Fact] // The account is kept by the server, signs in and gets the start screen; a second one with that name is refused
        public void CreateAccountSignsIn()
        {
            // Passing account: null starts with no ready account, so registering is the only way
            // to sign in.
            using (var run = new LauncherRun(account: null))
            {
                run.RunUntil(() => NetworkTest.connected);
                UserRegistration register = run.Get<UserRegistration>();
                run.Click("CreateAccount");
                // Click takes effect at once, so the registration form is already active without
                // pumping frames.
                Assert.True(register.gameObject.activeInHierarchy);
                register.username.text = "bea";
                register.password.text = "secret2";
                register.email.text = "bea@example.org";
                run.Click("Register");
                Assert.True(run.RunUntil(() => AccountManager.validUser));
                Assert.Equal("bea", AccountManager.currentUser);
                // The server keeps each account as a name|password|email line in accounts.txt.
                Assert.Contains("bea|secret2|bea@example.org", File.ReadAllText(Path.Combine(run.ServerData, "accounts.txt")));
                LoadingScreen loading = run.Get<LoadingScreen>();
                // A new account owns nothing, so the start screen it reaches is the trial offer.
                Assert.True(run.RunUntil(() => loading.trialActivateScreen.activeSelf), "no start screen after the account was created");
                Assert.False(run.Get<LoginCanvas>().loginPanel.activeSelf);

                run.Click("Logout");
                // One frame lets the logout settle before the registration form is reopened.
                EngineHost.RunFrame();
                run.Click("CreateAccount");
                // The fields still hold the values typed earlier, so Register submits the same
                // name a second time and the server refuses it.
                run.Click("Register");
                Assert.True(run.RunUntil(() => register.statusText.text == "Error: Username already exists!"));
                Assert.False(AccountManager.validUser);
            }
        }

        [Fact] // Signed out, the sign-in form is shown again and signs in again
        public void SignOutShowsTheLoginCanvas()
        {
            using (var run = new LauncherRun())
            {
                run.RunUntil(() => NetworkTest.connected);
                run.SignIn();
                Assert.True(run.RunUntil(() => AccountManager.validUser));
                Login login = run.Get<Login>();
                // The login form deactivates once the sign-in completes.
                Assert.True(run.RunUntil(() => !login.gameObject.activeInHierarchy));
                run.Click("Logout");
                run.RunUntil(() => login.gameObject.activeInHierarchy);
                Assert.False(AccountManager.validUser);
                // Signing out clears the stored password to an empty string and empties the
                // welcome label.
                Assert.Equal("", AccountManager.currentPassword);
                Assert.True(login.gameObject.activeInHierarchy);
                Assert.Equal("", run.Get<WelcomeText>().GetComponent<DrasavoText>().Text);

                // Signing in a second time in the same run checks that the logout left the sign-in
                // path usable.
                run.SignIn();
                Assert.True(run.RunUntil(() => AccountManager.validUser));
                Assert.Equal("ann", AccountManager.currentUser);
            }
        }

        [Fact] // The store's packs from the server; offline, the built-in map only
        public void StoreCatalogueComesFromTheServer()
        {
            using (var run = new LauncherRun())
            {
                // GetPackForIdentifier returns null until the catalogue has arrived from the
                // server.
                Assert.True(run.RunUntil(() => PackInfoManager.instance.GetPackForIdentifier("The Wild") != null));
                Assert.Equal("Quavobex", PackInfoManager.instance.GetPackForIdentifier("The Wild").Creator);
            }
            using (var run = new LauncherRun(online: false))
            {
                // _testedConnection becomes true when the connection test finishes whatever its
                // result, so the offline run waits on it rather than on connected.
                Assert.True(run.RunUntil(() => NetworkTest._testedConnection));
                // Offline, the store still counts maps from the built-in data but has no server
                // packs.
                run.RunUntil(() => PackAuthManager.instance.StoreMapsCount > 0);
                Assert.True(PackAuthManager.instance.StoreMapsCount > 0);
                Assert.Null(PackInfoManager.instance.GetPackForIdentifier("The Wild"));
            }
        }

        [Fact] // Nothing owned, no trial; the play button does nothing
        public void ProductCheckOwnsNothing()
        {
            using (var run = new LauncherRun())
            {
                run.RunUntil(() => NetworkTest.connected);
                run.SignIn();
                // productsKnownOnline is set once the online product check has answered;
                // productError false means that answer carried no error.
                Assert.True(run.RunUntil(() => PackAuthManager.productsKnownOnline));
                Assert.False(PackAuthManager.productError);
                Assert.Empty(PackAuthManager.GetAllowedProducts());
                Assert.False(PackAuthManager.ItemIsValid("MastersToolkit"));
                Assert.False(PackAuthManager.TrialHasBeenActivated("MastersToolkit"));

                run.Click("PlayMastersToolkit");
                // Nothing visible follows a refused click, so a fixed 30 frames pass before
                // checking that no install was queued and no user file was written.
                EngineHost.RunFrames(30);
                Assert.DoesNotContain("MastersToolkit", UpdateManager.installQueue);
                // SoftwarePath is joined directly with the file name, as in every path built from
                // it here.
                Assert.False(File.Exists(InstallLocationManager.SoftwarePath("MastersToolkit") + "user"));
            }
        }

        [Fact] // The Toolkit Beta's and the Touch Client's pages: for a user who owns nothing the beta's play button stays off;
                // the touch client's is on (no licence test) but its click stops at OnPress's licence check: nothing is installed
        public void BetaAndTouchClientPagesStayBehindTheLicence()
        {
            using (var run = new LauncherRun())
            {
                run.RunUntil(() => NetworkTest.connected);
                run.SignIn();
                Assert.True(run.RunUntil(() => PackAuthManager.productsKnownOnline));
                var log = new System.Collections.Generic.List<string>();
                var thrown = new System.Collections.Generic.List<string>();
                // Exceptions are logged separately from other messages, so the licence refusal can
                // be found in one list while the other must stay empty.
                Application.logMessageReceived += (message, stack, type) => (type == LogType.Exception ? thrown : log).Add(message);
                // OpenPage selects a top-level tab and then one of its sub-tabs.
                run.OpenPage("t1Software", "t2SoftwareToolkitBeta");
                Assert.False(run.Find("PlayMastersToolkitTest").GetComponent<UnityEngine.UI.Button>().interactable);
                // Clicking the disabled button is expected to do nothing; the queue check below
                // confirms it.
                run.Click("PlayMastersToolkitTest");
                run.OpenPage("t1Software", "t2SoftwareTouchClient");
                Assert.True(run.Find("PlayMTTouchClient").GetComponent<UnityEngine.UI.Button>().interactable);
                run.Click("PlayMTTouchClient");
                EngineHost.RunFrames(30);
                // OnPress logs this refusal for the product that fails the licence check.
                Assert.Contains("Item isn't valid: MTTouchClient", log);
                Assert.DoesNotContain("MTTouchClient", UpdateManager.installQueue);
                Assert.DoesNotContain("MastersToolkitTest", UpdateManager.installQueue);
                Assert.Empty(thrown); // The pages' play buttons open and are clicked without an error
            }
        }

        [Fact]
        public void StartTrialIsRefused()
        {
            using (var run = new LauncherRun())
            {
                run.RunUntil(() => NetworkTest.connected);
                run.SignIn();
                Assert.True(run.RunUntil(() => PackAuthManager.productsKnownOnline));
                bool? activated = null;
                // Stays null until the event fires, then holds the activation result.
                PackAuthManager.OnTrialActivated += ok => activated = ok;
                GameObject activate = run.Find("ActivateTrial");
                // The trial button is only reached once the start screen offering the trial is
                // active.
                Assert.True(run.RunUntil(() => activate.activeInHierarchy));
                LauncherRun.Click(activate);
                Assert.True(run.RunUntil(() => activated != null));
                Assert.False(activated.Value);
                // Only the start of the prompt text is checked.
                Assert.Contains(Object.FindObjectsOfType<AlertPrompt>(), a => a.promptText.Text.StartsWith("Could not activate your trial!"));
                Assert.False(PackAuthManager.TrialHasBeenActivated("MastersToolkit"));
                // A refused trial leaves zero seconds remaining.
                Assert.Equal(0, PackAuthManager.GetTrialSecondsRemaining("MastersToolkit"));
            }
        }

        [Fact]
        public void RedeemCodeIsRefused()
        {
            using (var run = new LauncherRun())
            {
                run.RunUntil(() => NetworkTest.connected);
                run.SignIn();
                Assert.True(run.RunUntil(() => PackAuthManager.productsKnownOnline));
                RedeemCodePanel redeem = run.Get<RedeemCodePanel>();
                redeem.codeRedeemField.text = "A";
                // Typing and then clearing fires the field's change handling, so the next check
                // sees the state for an empty code rather than the panel's initial state.
                redeem.codeRedeemField.text = "";
                Assert.False(redeem.redeemCodeBtn.interactable);
                redeem.codeRedeemField.text = "ABCD-1234";
                // A non-empty code enables the redeem button.
                Assert.True(redeem.redeemCodeBtn.interactable);
                run.Click("Redeem");
                Assert.True(run.RunUntil(() => redeem.codeRedeemStatusText.Text == "This is not a valid code!"));
                Assert.Empty(PackAuthManager.GetAllowedProducts());
                // The server logs the posted body, and the code travels in the softwarekey field.
                Assert.Contains("softwarekey=ABCD-1234", File.ReadAllText(Path.Combine(run.ServerData, "posted", "keys.log")));
            }
        }

        [Fact]
        public void SoftwareKeyIsRefused()
        {
            using (var run = new LauncherRun())
            {
                run.RunUntil(() => NetworkTest.connected);
                run.SignIn();
                Assert.True(run.RunUntil(() => PackAuthManager.productsKnownOnline));
                SoftwareKeyPanel key = run.Get<SoftwareKeyPanel>();
                // The key panel stays hidden until ShowSoftwareKeyPanel is clicked.
                Assert.False(key.gameObject.activeSelf);
                run.Click("ShowSoftwareKeyPanel");
                Assert.True(key.gameObject.activeSelf);
                key.keyInput.text = "KEY-0000";
                run.Click("Validate");
                Assert.True(run.RunUntil(() => key.statusText.text == "That is not a valid key"));
                Assert.False(PackAuthManager.ItemIsValid("MastersToolkit"));
                // After a refusal the panel stays open so another key can be entered.
                Assert.True(key.gameObject.activeSelf);
            }
        }

        [Fact] // Nothing owned and no trial → the trial screen; the toolkit screen hides itself
        public void StartScreenOffersTheTrial()
        {
            using (var run = new LauncherRun())
            {
                run.RunUntil(() => NetworkTest.connected);
                run.SignIn();
                LoadingScreen loading = run.Get<LoadingScreen>();
                Assert.True(run.RunUntil(() => loading.trialActivateScreen.activeSelf));
                // Once the trial screen has been chosen, the loading screen itself is hidden.
                run.RunUntil(() => !loading.gameObject.activeSelf);
                Assert.False(loading.gameObject.activeSelf);
                // With the toolkit, trial-complete and server-error screens off, the trial offer
                // is the only start screen picked.
                Assert.False(loading.toolkitScreen.activeSelf);
                Assert.False(loading.trialCompleteScreen.activeSelf);
                Assert.False(loading.serverErrorScreen.activeSelf);
            }
        }

        [Fact] // The Toolkit started behind the checks; a pack stamp is cleared at start and not set for a pack not owned; what the Launcher leaves for the Toolkit's start gate
        public void LaunchWritesUserFileAndConfigAndStartsTheToolkit()
        {
            // The prepare callback runs while the run is being built, so meta is already set when
            // the body reads it.
            string meta = null;
            using (var run = new LauncherRun(prepare: folder =>
            {
                // An official pack stamped for ann by an earlier launch.
                Directory.CreateDirectory(Path.Combine(folder, "QuavobexData", "Packs", "QuavobexThe Wild"));
                meta = Path.Combine(folder, "QuavobexData", "Packs", "QuavobexThe Wild", "The Wild.rwmeta");
                var pack = new ArkenPackMeta("The Wild", "Quavobex");
                pack.SetOfficial(true);
                // Stamping the hash with the user name makes Authorized return true for that user
                // until the stamp is cleared.
                pack.SetOfficialHash("ann");
                using (var f = File.Create(meta)) new BinaryFormatter().Serialize(f, pack);
                // A stand-in Toolkit at its default install path (beside the Launcher's folder).
                LauncherRun.WriteProgram(Path.Combine(folder, "MastersToolkit", "MastersToolkit.exe"));
                // The updater installed and no pack installed on its own: an install started at sign-in reads, after a pause,
                // the folder it clears from the patcher's settings, which a launch in that pause points at the Toolkit's.
                string launcher = Path.Combine(folder, "Launcher");
                // Turning off the built-in pack's auto-install keeps that install from starting at
                // sign-in.
                File.WriteAllText(Path.Combine(launcher, "config.cfg"), "AutoInstallBelveto=0\n");
                // With the patcher already installed at a version, sign-in does not download it
                // again.
                LauncherRun.WriteVersion(Path.Combine(launcher, "LauncherPatcher"), "1.0.0");
                File.WriteAllText(Path.Combine(launcher, "LauncherPatcher", "LauncherPatcher.exe"), "");
            }))
            {
                // The stamp is already gone right after start, before any sign-in.
                Assert.False(ReadMeta(meta).Authorized("ann"));
                run.RunUntil(() => NetworkTest.connected);
                run.SignIn();
                Assert.True(run.RunUntil(() => PackAuthManager.productsKnownOnline), "no answer to the product check");
                string install = InstallLocationManager.SoftwarePath("MastersToolkit");

                // LaunchToolkit is private, so reflection calls it directly, skipping the play
                // button's click handling.
                typeof(PlayButton).GetMethod("LaunchToolkit", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(run.Get<PlayButton>(), null);

                string[] user = File.ReadAllLines(install + "user");
                // The user file holds three lines: the user name, the packs base path and the data
                // path.
                Assert.Equal(new[] { "ann", InstallLocationManager.PacksBasePath, InstallLocationManager.QuavobexDataPath }, user);
                Assert.Contains("datapath=" + InstallLocationManager.QuavobexDataPath, File.ReadAllLines(install + "config.cfg"));
                // The launched program writes a started file holding the arguments it received.
                Assert.True(run.RunUntil(() => File.Exists(install + "started")), "the stand-in Toolkit did not report its start");
                Assert.Equal("--LaunchArgs=default", File.ReadAllText(install + "started").Trim());
                // The user owns nothing, so the launch does not stamp the pack again.
                Assert.False(ReadMeta(meta).Authorized("ann"));
            }
        }

        static ArkenPackMeta ReadMeta(string path)
        {
            // Reads back one pack meta written with BinaryFormatter.
            using (var f = File.OpenRead(path)) return (ArkenPackMeta)new BinaryFormatter().Deserialize(f);
        }

        [Fact] // The indicator follows the network; clicked, it tests again; offline, it shows so
        public void OnlineIndicatorFollowsTheNetworkAndOfflineMode()
        {
            using (var run = new LauncherRun())
            {
                OnlineIndicator indicator = run.Get<OnlineIndicator>();
                Assert.True(run.RunUntil(() => NetworkTest.connected));
                EngineHost.RunFrame();
                // One more frame lets the indicator react to the connected state.
                Assert.False(indicator.offlineSection.activeSelf);

                run.Click("OnlineIndicator");
                // The click sets CONNECTING at once, before the new connection test answers.
                Assert.Equal("CONNECTING", indicator.offlineText.Text);
                Assert.True(run.RunUntil(() => NetworkTest.connected && !indicator.offlineSection.activeSelf));
            }
            using (var run = new LauncherRun(online: false))
            {
                OnlineIndicator indicator = run.Get<OnlineIndicator>();
                // Offline, the indicator's offline section comes up and the connection flag stays
                // false.
                Assert.True(run.RunUntil(() => indicator.offlineSection.activeSelf));
                Assert.False(NetworkTest.connected);
            }
        }

        [Fact] // The side menu's Toolkit patch notes list its versions, newest shown, another picked; the news ticker
        public void PatchNotesAndNewsComeFromTheServer()
        {
            using (var run = new LauncherRun())
            {
                PatchNotesManager notes = run.Get<PatchNotesManager>();
                // The default notes file lists two Toolkit versions.
                Assert.True(run.RunUntil(() => notes.VersionsForSoftware("MastersToolkit").Count == 2));
                run.OpenPage("t1PatchNotes", "t2PatchToolkit");
                PatchNotesUI page = run.Get<PatchNotesUI>();
                Assert.True(page.gameObject.activeInHierarchy);
                // The newest version is shown first, as a Version line followed by its notes.
                Assert.True(run.RunUntil(() => page.patchNoteText.Text == "Version 1.1.0\nFaster map loading."));
                // Version buttons are listed newest first.
                Assert.Equal(new[] { "1.1.0", "1.0.0" }, page.versionsList.GetComponentsInChildren<TextButton>().Select(b => b.Text));
                // Index 1 is the older release; clicking it replaces the shown note.
                LauncherRun.Click(page.versionsList.GetComponentsInChildren<PatchVersionButton>()[1].gameObject);
                Assert.Equal("Version 1.0.0\nFirst release.", page.patchNoteText.Text);
                NewsPanel news = run.Get<NewsPanel>();
                // The news ticker text also comes from the server.
                Assert.True(run.RunUntil(() => news.newsText.text == "Winter sale on packs"));
            }
        }

        [Fact] // A release listed by its version line alone (no notes yet) is listed with the others
        public void PatchNoteWithOnlyItsVersionIsListed()
        {
            // Serve places a file at the given host path under the run's server data, replacing
            // the default notes for this run.
            using (var run = new LauncherRun(prepare: folder => LauncherRun.Serve(folder, "downloads.example/PatchNotes/MastersToolkit.txt",
                "1.2.0\n--------\n1.1.0\nFaster map loading.\n")))
            {
                PatchNotesManager notes = run.Get<PatchNotesManager>();
                // Both blocks are kept, including the first with no note lines.
                run.RunUntil(() => notes.VersionsForSoftware("MastersToolkit").Count == 2);
                run.OpenPage("t1PatchNotes", "t2PatchToolkit");
                PatchNotesUI page = run.Get<PatchNotesUI>();
                // A block with no note lines is shown as its Version line followed only by a
                // newline.
                Assert.True(run.RunUntil(() => page.patchNoteText.Text == "Version 1.2.0\n"));
                Assert.Equal(new[] { "1.2.0", "1.1.0" }, page.versionsList.GetComponentsInChildren<TextButton>().Select(b => b.Text));
                LauncherRun.Click(page.versionsList.GetComponentsInChildren<PatchVersionButton>()[1].gameObject);
                Assert.Equal("Version 1.1.0\nFaster map loading.", page.patchNoteText.Text);
            }
        }

        [Fact] // The Toolkit patch notes opened before the notes have arrived list them once they do
        public void PatchNotesOpenedBeforeTheyArriveAreListed()
        {
            using (var run = new LauncherRun())
            {
                // The page is opened before any notes have loaded, with no wait in between.
                run.OpenPage("t1PatchNotes", "t2PatchToolkit");
                PatchNotesUI page = run.Get<PatchNotesUI>();
                // The page fills itself in once the notes arrive.
                Assert.True(run.RunUntil(() => page.patchNoteText.Text == "Version 1.1.0\nFaster map loading."));
                Assert.Equal(new[] { "1.1.0", "1.0.0" }, page.versionsList.GetComponentsInChildren<TextButton>().Select(b => b.Text));
            }
        }

        [Fact] // After the online product check, the messages whose conditions hold (nothing owned, user ann)
        public void MessagesForTheLicenceStateAreShown()
        {
            using (var run = new LauncherRun(prepare: folder => LauncherRun.Serve(folder, "downloads.example/Messages.txt",
                "Welcome\nSHOWALL:true\nHello!\n--------\nBuyers\nTOOLKITPURCHASED:true\nThanks for buying.\n--------\nTry\nTOOLKITPURCHASED:false|USER:ann\nAnn, try it.<br>30 days.\n")))
            {
                MessageManager messages = run.Get<MessageManager>();
                run.RunUntil(() => NetworkTest.connected);
                run.SignIn();
                // The open-messages button only appears after the online product check.
                Assert.True(run.RunUntil(() => messages.openMessagesObj.activeSelf));
                run.Click("OpenMessages");
                string[] shown = Object.FindObjectsOfType<AlertPrompt>().Select(a => a.promptText.Text).ToArray();
                Assert.Contains("Hello!", shown);
                // The body's <br> is shown as a newline.
                Assert.Contains("Ann, try it.\n30 days.", shown);
                // The buyers' message stays hidden because nothing is owned.
                Assert.DoesNotContain("Thanks for buying.", shown);
            }
        }

        [Fact] // A messages file ending with its separator line still shows its messages
        public void MessagesFileEndingWithASeparatorIsShown()
        {
            using (var run = new LauncherRun(prepare: folder => LauncherRun.Serve(folder, "downloads.example/Messages.txt",
                "Welcome\nSHOWALL:true\nHello!\n--------\n")))
            {
                MessageManager messages = run.Get<MessageManager>();
                run.RunUntil(() => NetworkTest.connected);
                run.SignIn();
                Assert.True(run.RunUntil(() => messages.openMessagesObj.activeSelf));
                run.Click("OpenMessages");
                Assert.Contains("Hello!", Object.FindObjectsOfType<AlertPrompt>().Select(a => a.promptText.Text));
            }
        }

        [Fact]
        public void FeedbackIsPosted()
        {
            using (var run = new LauncherRun())
            {
                SubmitFeedback feedback = run.Get<SubmitFeedback>();
                run.Click("t1Support");
                run.Click("OpenFeedback");
                Assert.True(feedback.gameObject.activeInHierarchy);
                LauncherRun.Click(feedback.enjoyedToggle.gameObject);
                LauncherRun.Click(feedback.alreadyPurchasedToggle.gameObject);
                feedback.feedbackField.text = "More maps";
                run.Click("Submit");
                string log = Path.Combine(run.ServerData, "posted", "feedback.log");
                // The feedback panel is destroyed after a successful post, which Unity's ==
                // reports as null.
                Assert.True(run.RunUntil(() => feedback == null));
                // The form fields are posted URL-encoded, with the space in the feedback text sent
                // as %20.
                Assert.Contains("enjoyed=1&wouldpurchase=2&feedback=More%20maps", File.ReadAllText(log));
                Assert.Contains(Object.FindObjectsOfType<AlertPrompt>(), a => a.promptText.Text == "Thankyou for submitting your feedback!");
            }
        }

        [Fact] // Auto after sign-in: the launcher's patcher is downloaded, unzipped beside the Launcher, its zip deleted
        public void SignInInstallsThePatcher()
        {
            string zip = null;
            using (var run = new LauncherRun(prepare: folder =>
            {
                // Files under ServerData/files are laid out by host and path, matching the address
                // the patcher is downloaded from.
                zip = Path.Combine(folder, "ServerData", "files", "content.example", "LauncherPatcher", "builds", "LauncherPatcher.zip");
                Directory.CreateDirectory(Path.GetDirectoryName(zip));
                using (var z = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(File.Create(zip)))
                    foreach (string name in new[] { "LauncherPatcher.exe", "version" })
                    {
                        z.PutNextEntry(new ICSharpCode.SharpZipLib.Zip.ZipEntry(name));
                        // Each entry holds its own name as text, so the unpacked program can be
                        // checked by its content.
                        byte[] data = System.Text.Encoding.UTF8.GetBytes(name);
                        z.Write(data, 0, data.Length);
                    }
            }))
            {
                string patcher = InstallLocationManager.LauncherPatcherPath;
                run.RunUntil(() => NetworkTest.connected);
                run.SignIn();
                // Done means the patcher counts as installed and its downloaded zip has been
                // deleted.
                Assert.True(run.RunUntil(() => InstallLocationManager.IsInstalled("LauncherPatcher") && !File.Exists(patcher + "LauncherPatcher.zip")));
                Assert.Equal("LauncherPatcher.exe", File.ReadAllText(patcher + "LauncherPatcher.exe"));
                // The patcher leaves the install queue once its install ends.
                Assert.True(run.RunUntil(() => !UpdateManager.installQueue.Contains("LauncherPatcher")));
            }
        }

        [Fact] // Auto after sign-in: the patcher is current, the Launcher has an update; the installation settings' check counts it
        public void SignInChecksForUpdates()
        {
            using (var run = new LauncherRun(prepare: folder =>
            {
                string launcher = Path.Combine(folder, "Launcher");
                // Auto-installs are off, so sign-in only checks for updates.
                File.WriteAllText(Path.Combine(launcher, "config.cfg"), "AutoInstallToolkit=0\nAutoInstallBelveto=0\n");
                LauncherRun.WriteVersion(launcher, "1.0.0");
                LauncherRun.WriteVersion(Path.Combine(launcher, "LauncherPatcher"), "1.0.0");
                File.WriteAllText(Path.Combine(launcher, "LauncherPatcher", "LauncherPatcher.exe"), "");
                string versions = Path.Combine(folder, "ServerData", "files", "storage.example", "contentserver");
                Directory.CreateDirectory(Path.Combine(versions, "LauncherPatcher", "patches"));
                Directory.CreateDirectory(Path.Combine(versions, "Launcher", "patches"));
                File.WriteAllText(Path.Combine(versions, "LauncherPatcher", "patches", "versions.txt"), "1.0.0\n");
                // The server lists a newer Launcher version than the installed 1.0.0, while the
                // patcher's list matches its installed version.
                File.WriteAllText(Path.Combine(versions, "Launcher", "patches", "versions.txt"), "1.0.0\n1.1.0\n");
            }))
            {
                run.RunUntil(() => NetworkTest.connected);
                run.SignIn();
                Assert.True(run.RunUntil(() => UpdateManager.UpdateAvailable("QuavobexLauncher")));
                Assert.Equal("1.1.0", UpdateManager.availableUpdates["QuavobexLauncher"]);
                Assert.False(UpdateManager.UpdateAvailable("LauncherPatcher"));
                // The current version is read from the version file WriteVersion placed in the
                // Launcher's folder.
                Assert.Equal("1.0.0", run.Get<global::Launcher>().GetCurrentVersion("QuavobexLauncher"));

                run.OpenPage("t1Settings", "t2SettingsInstallation");
                run.Click("RefreshPatchCheck");
                // The settings page's manual check reports its count in a prompt, and the one
                // Launcher update is that count.
                Assert.True(run.RunUntil(() => Object.FindObjectsOfType<AlertPrompt>().Any(a => a.promptText.Text == "1 updates found")));
            }
        }

        [Fact] // The Launcher's versions file can't be fetched at sign-in: that check ends with no update, and a later check finds the update once it can
        public void FailedCheckDoesNotStopLaterChecks()
        {
            using (var run = new LauncherRun(prepare: folder =>
            {
                string launcher = Path.Combine(folder, "Launcher");
                File.WriteAllText(Path.Combine(launcher, "config.cfg"), "AutoInstallToolkit=0\nAutoInstallBelveto=0\n");
                LauncherRun.WriteVersion(launcher, "1.0.0");
                LauncherRun.WriteVersion(Path.Combine(launcher, "LauncherPatcher"), "1.0.0");
                File.WriteAllText(Path.Combine(launcher, "LauncherPatcher", "LauncherPatcher.exe"), "");
                // Only the patcher's versions file is served, so fetching the Launcher's list
                // fails.
                LauncherRun.Serve(folder, "storage.example/contentserver/LauncherPatcher/patches/versions.txt", "1.0.0\n");
            }))
            {
                run.RunUntil(() => NetworkTest.connected);
                run.SignIn();
                // A failed check still records an entry for the Launcher, which is how the end of
                // the check is seen.
                Assert.True(run.RunUntil(() => UpdateManager.availableUpdates.ContainsKey("QuavobexLauncher")), "the failed check never ended");
                // That recorded entry does not count as an available update.
                Assert.False(UpdateManager.UpdateAvailable("QuavobexLauncher"));

                // The Launcher's versions list is served only now, so only the later manual check
                // can find the update.
                LauncherRun.Serve(run.Folder, "storage.example/contentserver/Launcher/patches/versions.txt", "1.0.0\n1.1.0\n");
                run.OpenPage("t1Settings", "t2SettingsInstallation");
                run.Click("RefreshPatchCheck");
                Assert.True(run.RunUntil(() => Object.FindObjectsOfType<AlertPrompt>().Any(a => a.promptText.Text == "1 updates found")));
                Assert.Equal("1.1.0", UpdateManager.availableUpdates["QuavobexLauncher"]);
                // No loading bar prompt is left open after the checks.
                Assert.Empty(Object.FindObjectsOfType<LoadBarPrompt>());
            }
        }

        [Fact] // The decrypted version files of the Launcher and the Toolkit; none installed, no label
        public void VersionsOfTheInstalledSoftwareAreShown()
        {
            using (var run = new LauncherRun(prepare: folder =>
            {
                LauncherRun.WriteVersion(Path.Combine(folder, "Launcher"), "2.3.4");
                LauncherRun.WriteVersion(Path.Combine(folder, "MastersToolkit"), "5.6.7");
            }))
            {
                EngineHost.RunFrame();
                // Passing true includes inactive children, so labels on hidden pages are found as
                // well.
                ShowCurrentVersion[] labels = GameObject.Find("Launcher").GetComponentsInChildren<ShowCurrentVersion>(true);
                Assert.Equal("Launcher version 2.3.4", labels.Single(l => l.software == "QuavobexLauncher").GetComponent<DrasavoText>().Text);
                // The Launcher's label and the Toolkit's label use different text formats around
                // the version.
                Assert.Equal("v5.6.7", labels.Single(l => l.software == "MastersToolkit").GetComponent<DrasavoText>().Text);
            }
            using (var run = new LauncherRun())
            {
                EngineHost.RunFrame();
                // With no version file installed, the label stays empty.
                Assert.Equal("", run.Get<ShowCurrentVersion>().GetComponent<DrasavoText>().Text);
            }
        }

        [Fact] // Quit hovered plays its UI sound with no error
        public void CloseWritesTheConfigAndQuits()
        {
            using (var run = new LauncherRun())
            {
                // A changed setting lets the test check that quitting writes the config file.
                ConfigFileManager.SetConfigVariable("AutoInstallToolkit", false);
                var thrown = new System.Collections.Generic.List<string>();
                Application.LogCallback onLog = (message, stack, type) => { if (type == LogType.Exception) thrown.Add(message); };
                Application.logMessageReceived += onLog;
                ExecuteEvents.Execute(run.Find("Quit"), new PointerEventData(EventSystem.current), ExecuteEvents.pointerEnterHandler);
                // The handler is removed right away, so only errors from the hover are collected.
                Application.logMessageReceived -= onLog;
                Assert.Empty(thrown);
                run.Click("Quit");
                EngineHost.RunFrame();
                // QuitRequested records the quit request, and the test process keeps running.
                Assert.True(EngineHost.QuitRequested);
                // False is written to the config as 0.
                Assert.Contains("AutoInstallToolkit=0", File.ReadAllLines(Path.Combine(run.LauncherFolder, "config.cfg")));
            }
        }
    }
}
