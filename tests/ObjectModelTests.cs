/*
 * Lays out, in a temporary folder, a verifier install with two WDF rule sets and a default
 * configuration, plus a driver folder. The tests then run RulesManager, SlamConfig, Sdv, Rule and
 * FileUtility on files shaped like those the verifier and the window produce. all.sdv names
 * default.sdv, so nested set expansion and the cut at the first dot are both exercised. Several
 * assertions cover the tolerant paths: missing files give empty lists, null or an empty Rule,
 * truncated XML reads as missing, and writes into a missing folder return false.
 */
using System;
using System.Collections;
using System.IO;
using Microsoft.StaticDriverVerifier.StaticDV.ObjectModel;
using Xunit;

namespace SDVController.Tests
{
    /// <summary>
    /// The object model on the files that the window and the verifier read and write.
    /// </summary>
    public class ObjectModelTests : IDisposable
    {
        private TempFolder folder = new TempFolder();
        private String sdvPath;
        private String driverFolder;

        public ObjectModelTests()
        {
            // The window passes the install folder with a trailing separator.
            sdvPath = folder.Root + Path.DirectorySeparatorChar;
            // driverFolder is absolute, so when tests pass it as both the folder and the working
            // folder, Path.Combine discards the working folder.
            driverFolder = Path.Combine(folder.Root, "driver");
            Directory.CreateDirectory(driverFolder);
            folder.Write(Path.Combine("data", "WDF", "default.sdv"), "IrqlCheck\nSpinLock\n");
            // ReadFile expands "default.sdv" into its rules and keeps "DeviceInit.slic" whole;
            // only GetAvailableRules cuts it at the dot.
            folder.Write(Path.Combine("data", "WDF", "all.sdv"), "default.sdv\nDeviceInit.slic\n");
            folder.Write(Path.Combine("data", "WDF", "sdv-default.xml"),
                "<SlamConfig><Timeout>3000</Timeout><Spaceout>6000</Spaceout><NumberOfThreads>0</NumberOfThreads></SlamConfig>");
        }

        public void Dispose()
        {
            folder.Dispose();
        }

        [Fact]
        public void RuleSetsAndRulesOfADataFolder()
        {
            // The ordinal, case-insensitive sort puts all.sdv before default.sdv, whatever order
            // the directory listing gives.
            Assert.Equal(new ArrayList { "all.sdv", "default.sdv" }, RulesManager.GetAvailableRuleSets(sdvPath, "WDF"));
            // default.sdv is read for itself and through all.sdv, yet each rule shows once.
            Assert.Equal(new ArrayList { "DeviceInit", "IrqlCheck", "SpinLock" }, RulesManager.GetAvailableRules(sdvPath, "WDF"));
            // No data\WDM folder exists, so both lists are empty rather than an exception.
            Assert.Empty(RulesManager.GetAvailableRuleSets(sdvPath, "WDM"));
            Assert.Empty(RulesManager.GetAvailableRules(sdvPath, "WDM"));
        }

        [Fact]
        public void RuleFileLineNamingASetStandsForItsRules()
        {
            // writeCurrentConfiguration leaves the chosen set's name in sdv-user.sdv.
            String userFile = folder.Write(Path.Combine("driver", "sdv-user.sdv"), "default.sdv");
            // The set name is resolved in data\WDF, not beside the user file.
            Assert.Equal(new ArrayList { "IrqlCheck", "SpinLock" }, RulesManager.ReadFile(userFile, sdvPath, "WDF"));

            // Trimming removes the spaces and the tab, and the blank line is skipped.
            String customFile = folder.Write(Path.Combine("driver", "custom.sdv"), "  IrqlCheck \n\n\tSpinLock\n");
            Assert.Equal(new ArrayList { "IrqlCheck", "SpinLock" }, RulesManager.ReadFile(customFile, sdvPath, "WDF"));

            Assert.Empty(RulesManager.ReadFile(Path.Combine(driverFolder, "missing.sdv"), sdvPath, "WDF"));
        }

        [Fact]
        public void WrittenRuleFileReadsBack()
        {
            String userFile = Path.Combine(driverFolder, "sdv-user.sdv");
            // The file holds DeviceInit, then default.sdv; reading it back expands the set after
            // the rule, giving the order asserted.
            Assert.True(RulesManager.WriteFile(userFile, new ArrayList { "DeviceInit" }, new ArrayList { "default.sdv" }));
            Assert.Equal(new ArrayList { "DeviceInit", "IrqlCheck", "SpinLock" }, RulesManager.ReadFile(userFile, sdvPath, "WDF"));

            // With the folder missing, WriteAllLines throws DirectoryNotFoundException, an
            // IOException, so WriteFile returns false.
            Assert.False(RulesManager.WriteFile(Path.Combine(driverFolder, "missing", "sdv-user.sdv"), new ArrayList { "DeviceInit" }, new ArrayList()));
        }

        [Fact]
        public void ConfigurationWrittenIntoTheDriverFolderReadsBack()
        {
            String dataFolder = Path.Combine(sdvPath, "data", "WDF") + Path.DirectorySeparatorChar;
            // The driver folder has no sdv-default.xml yet; TryRead turns the file-not-found error
            // into null.
            Assert.Null(SlamConfig.DESerialize(driverFolder, driverFolder));

            // writeControllerConfiguration starts from the data folder's configuration.
            SlamConfig config = SlamConfig.DESerialize(dataFolder, driverFolder);
            Assert.Equal(3000, config.Timeout);
            // The timeout is in seconds: 45 minutes × 60 = 2700, the value read back below.
            config.Timeout = 45 * 60;
            config.NumberOfThreads = 2;
            Assert.True(config.Serialize(driverFolder, driverFolder));

            SlamConfig read = SlamConfig.DESerialize(driverFolder, driverFolder);
            Assert.Equal(2700, read.Timeout);
            // Spaceout was never changed, so it carries the data folder's 6000 into the driver's
            // file.
            Assert.Equal(6000, read.Spaceout);
            Assert.Equal(2, read.NumberOfThreads);

            // Truncated XML makes XmlSerializer throw InvalidOperationException, which TryRead
            // maps to null.
            folder.Write(Path.Combine("driver", "sdv-default.xml"), "<SlamConfig><Timeout>30");
            Assert.Null(SlamConfig.DESerialize(driverFolder, driverFolder));
            // File.Create fails in the missing subfolder, so Serialize returns false instead of
            // throwing.
            Assert.False(config.Serialize(Path.Combine(driverFolder, "missing"), driverFolder));
        }

        [Fact]
        public void CheckResultsReadWithTheirCounts()
        {
            folder.Write(Path.Combine("driver", "sdv", "check_sdv.xml"),
                "<Sdv><SDVExitCode>0</SDVExitCode><Drivers><Driver>"
                + "<Rules>"
                + "<Rule><Name>irql.fsm</Name><Result>Defect</Result><RoleSignature>_read</RoleSignature>"
                + "<ResultCollection><Result><Iterations>4</Iterations><Error>1</Error></Result>"
                + "<Result><Iterations>3</Iterations><Error>2</Error></Result></ResultCollection></Rule>"
                + "<Rule><Name>init.fsm</Name><Precondition>true</Precondition><PreconditionResult>Pass</PreconditionResult></Rule>"
                + "</Rules>"
                + "<PreprocessedRules><Rule><Name>lock.fsm</Name></Rule></PreprocessedRules>"
                + "<EntryPoints><string>DriverEntry</string><string>EvtDeviceAdd</string></EntryPoints>"
                + "<Loc>120</Loc>"
                + "</Driver></Drivers></Sdv>");

            // processPreviousResults copies the file beside the project, reads it there and deletes the copy.
            FileUtility.CopyFile(Path.Combine(driverFolder, "sdv", "check_sdv.xml"), Path.Combine(driverFolder, "check_sdv.xml"), driverFolder);
            // DeserializeSdv uses XmlFile.Read, which throws rather than returning null, so the
            // copy must exist at this point.
            Sdv sdv = Sdv.DeserializeSdv(driverFolder, driverFolder + Path.DirectorySeparatorChar);
            FileUtility.Del(Path.Combine(driverFolder, "check_sdv.xml"), driverFolder);
            Assert.False(File.Exists(Path.Combine(driverFolder, "check_sdv.xml")));

            Assert.Equal(0, sdv.SDVExitCode);
            Driver driver = sdv.Drivers[0];
            // PreconditionRules has no element in the file, so it keeps the empty list from its
            // initializer.
            Assert.Equal(2, driver.Rules.Count);
            Assert.Single(driver.PreprocessedRules);
            Assert.Empty(driver.PreconditionRules);
            Assert.Equal(2, driver.EntryPoints.Count);
            Assert.Equal(120, driver.Loc);
            Assert.Equal("_read", driver.Rules[0].RoleSignature);
            // Results keep their file order: index 1 is the second Result, with Error 2.
            Assert.Equal(2, driver.Rules[0].ResultCollection[1].Error);
            Assert.Equal(4, driver.Rules[0].ResultCollection[0].Iterations);
            Assert.True(driver.Rules[1].Precondition);
            Assert.Equal("Pass", driver.Rules[1].PreconditionResult);
        }

        [Fact]
        public void RuleResultFileGivesItsNameOnlyWhenComplete()
        {
            String complete = "<Rule><Name>irql.fsm</Name><Result>Pass</Result>"
                + "<ResultCollection><Result><Iterations>5</Iterations><Error>0</Error></Result></ResultCollection></Rule>";
            // With no results file, DeserializeRule returns a new Rule whose Name is the
            // initializer's empty string.
            Rule missing = Rule.DeserializeRule("irql", driverFolder, driverFolder);
            Assert.Equal(String.Empty, missing.Name);
            Assert.Empty(missing.ResultCollection);

            // The ".done" marker may appear while the verifier is still writing the rule's file.
            folder.Write(Path.Combine("driver", "sdv", "results", "irql.xml"), complete.Substring(0, 40));
            Rule partial = Rule.DeserializeRule("irql", driverFolder, driverFolder);
            Assert.Equal(String.Empty, partial.Name);
            Assert.Empty(partial.ResultCollection);

            folder.Write(Path.Combine("driver", "sdv", "results", "irql.xml"), complete);
            Rule rule = Rule.DeserializeRule("irql", driverFolder, driverFolder);
            // Only a complete file yields the name in its "irql.fsm" form.
            Assert.Equal("irql.fsm", rule.Name);
            Assert.Equal("Pass", rule.Result);
            Assert.Equal(5, rule.ResultCollection[0].Iterations);
        }

        [Fact]
        public void CachedLibrariesLoadedWhenThereIsACache()
        {
            Sdv sdv = new Sdv();
            // folder.Root is absolute, so Path.Combine ignores driverFolder, and the cache path
            // lies under the temporary root.
            sdv.LoadCacheData(folder.Root, driverFolder);
            Assert.Empty(sdv.StandaloneLibraries);

            folder.Write(Path.Combine("Microsoft", "SDV", "sdv-cache.xml"),
                "<Sdv><StandaloneLibraries><StandaloneLibrary><Path>C:\\lib</Path><Vcxproj>lib.vcxproj</Vcxproj></StandaloneLibrary>"
                + "</StandaloneLibraries></Sdv>");
            // LoadCacheData appends to the existing list, so the count is 1 only because the first
            // call found no cache.
            sdv.LoadCacheData(folder.Root, driverFolder);
            Assert.Single(sdv.StandaloneLibraries);
            Assert.Equal("C:\\lib", sdv.StandaloneLibraries[0].Path);
            Assert.Equal("lib.vcxproj", sdv.StandaloneLibraries[0].Vcxproj);
        }
    }
}
