/*
 * Builds small driver projects in a temporary folder and runs them through
 * MsBuildEnvironmentClass. GetDriverType evaluates each project under a given platform and
 * configuration, and IsSupportedDriverType checks the type it returns against data folders under
 * the temporary root. The constructor creates only data\WDF and data\NDIS, so WDM serves as the
 * unsupported type. Each test disposes its temporary folder afterwards.
 */
using System;
using System.IO;
using MsBuildEnvironment;
using Xunit;

namespace SDVController.Tests
{
    /// <summary>
    /// Driver type detection on small driver projects, with no C++ imports.
    /// </summary>
    public class MsBuildEnvironmentTests : IDisposable
    {
        private TempFolder folder = new TempFolder();
        private String sdvPath;

        public MsBuildEnvironmentTests()
        {
            sdvPath = folder.Root + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(Path.Combine(folder.Root, "data", "WDF"));
            Directory.CreateDirectory(Path.Combine(folder.Root, "data", "NDIS"));
        }

        public void Dispose()
        {
            folder.Dispose();
        }

        private String writeProject(String body)
        {
            return folder.Write(Path.Combine("driver", "driver.vcxproj"),
                "<Project ToolsVersion=\"12.0\" xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\">" + body + "</Project>");
        }

        [Fact]
        public void KmdfProjectIsSupportedThroughTheWdfDataFolder()
        {
            String project = writeProject("<PropertyGroup><DriverType>KMDF</DriverType></PropertyGroup>");
            // The project links neither ndis.lib nor storport.lib, so the DriverType property
            // comes back as written.
            String driverType = MsBuildEnvironmentClass.GetDriverType(project, sdvPath, "x64", "Release");
            Assert.Equal("KMDF", driverType);

            int errorNum = 0;
            String errorMessage = String.Empty;
            // KMDF is looked up as data\WDF, which exists, so the call returns true and leaves
            // errorNum at its starting 0.
            Assert.True(MsBuildEnvironmentClass.IsSupportedDriverType(driverType, project, "x64", "Release", ref errorNum, ref errorMessage, sdvPath));
            Assert.Equal(0, errorNum);
        }

        [Fact]
        public void ProjectLinkingNdisIsNdisInThatConfiguration()
        {
            // linksLibrary splits AdditionalDependencies on ';' and keeps the last piece after
            // '\\' or '/', so "...\\ndis.lib" matches whatever the folder part evaluates to.
            String project = writeProject("<PropertyGroup><DriverType>WDM</DriverType></PropertyGroup>"
                + "<ItemDefinitionGroup Condition=\"'$(Configuration)|$(Platform)'=='Release|x64'\"><Link>"
                + "<AdditionalDependencies>$(DDK_LIB_PATH)\\ndis.lib;%(AdditionalDependencies)</AdditionalDependencies>"
                + "</Link></ItemDefinitionGroup>");
            Assert.Equal("NDIS", MsBuildEnvironmentClass.GetDriverType(project, sdvPath, "x64", "Release"));
            // In Debug the condition is false, so ndis.lib is not among the dependencies and the
            // WDM property is returned.
            Assert.Equal("WDM", MsBuildEnvironmentClass.GetDriverType(project, sdvPath, "x64", "Debug"));
            // A project with no DriverType property yields an empty string, not null.
            Assert.Equal(String.Empty, MsBuildEnvironmentClass.GetDriverType(writeProject(String.Empty), sdvPath, "x64", "Release"));
        }

        [Fact]
        public void DriverTypeWithoutDataFolderIsNotSupported()
        {
            String project = writeProject("<PropertyGroup><DriverType>WDM</DriverType></PropertyGroup>");
            int errorNum = 0;
            String errorMessage = String.Empty;
            // There is no data\WDM folder, so errorNum is set to 1 and the message names the type.
            Assert.False(MsBuildEnvironmentClass.IsSupportedDriverType("WDM", project, "x64", "Release", ref errorNum, ref errorMessage, sdvPath));
            Assert.NotEqual(0, errorNum);
            Assert.Contains("WDM", errorMessage);
            // LoadProject throws for a project file that does not exist; GetDriverType passes that
            // exception on.
            Assert.Throws<Microsoft.Build.Exceptions.InvalidProjectFileException>(
                () => MsBuildEnvironmentClass.GetDriverType(Path.Combine(folder.Root, "missing.vcxproj"), sdvPath, "x64", "Release"));
        }
    }
}
