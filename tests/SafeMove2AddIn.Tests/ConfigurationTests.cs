/*
 * Round-trip tests for the SafeMove configuration model. A fixed Seal is built in memory,
 * serialized to a MemoryStream and read back, then checked with ConfigurationComparer and by
 * direct field asserts. Other tests cover the optional PIN, the checksum, refusal of malformed
 * input, motor calibration files, the shipped factory settings and the XSL report stylesheet.
 * Repository files are found by walking up from the test output directory to the solution file.
 */
using SafeMoveConfigurations;
using SafeMoveConfigurations.Versions._1;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Xsl;
using Xunit;

namespace SafeMove2AddIn.Tests
{
    public class ConfigurationTests
    {
        /// <summary>
        /// Builds one value in every supervision and monitor section, so a round trip exercises
        /// each of them. Fractional values such as 2000.125, 1000.3, 45.25 and 120.5 check that
        /// doubles survive exactly. Each call returns a new object, so a test can change one copy
        /// and compare it with a fresh one. Stop modes are stored as the names of StopModeType
        /// values.
        /// </summary>
        private static Seal CreateConfiguration()
        {
            return new Seal
            {
                SafetyControllerUserData = new SafetyControllerUserData
                {
                    PSC_ConfigVersion = "1.1.0",
                    PSC_HWVersion = "1.0.0",
                    Robot = new Robot
                    {
                        NoOfAxis = 6,
                        Mechanical_Unit_Name = "ROB_1",
                        StartSpdOffset = 100,
                        Robot_Serial_Number = new Robot_Serial_Number { Robot_Serial_Number_High_Part = "14", Robot_Serial_Number_Low_Part = "5812" },
                        Robot_Baseframe = new Robot_Baseframe { Orient_U0 = 1 },
                        Joint_Limits = new Joint_Limits { Joint_Limit = new[] { new Joint_Limit { JointID = 1, Lower_Bound = -180, Upper_Bound = 180 } } }
                    },
                    Flange_Super_Pose = new[] { new Flange_Super_Pose { ToolID = "1", z_0 = 120.5, q_1 = 1 } },
                    ToolZone_Supervision = new ToolZone_Supervision
                    {
                        Stop = StopModeType.Protective_stop.ToString(),
                        Zone = new[] { CreateZone(1, 0), CreateZone(3, 500) }
                    },
                    ToolZone_Monitor = new ToolZone_Monitor
                    {
                        MZone = new[]
                        {
                            new MZone
                            {
                                // MinSpeedSpecified is set so MinSpeed counts as present.
                                // IncludeElbowSpecified is left unset, and the round-trip test
                                // expects it to stay false after reading back.
                                ZoneID = 2, Output_ID = 4, MaxSpeed = 250, MinSpeed = 10, MinSpeedSpecified = true, VertexCount = 1,
                                MDimension_Z = new MDimension_Z { Pos_Z_lower = 0, Pos_Z_upper = 1500 },
                                MPos = new[] { new MZonePos { PosID = 1, Pos_X = 10, Pos_Y = 20 } },
                                MToolOrient = new MToolOrient { MVect_X = new Vector { X = 1000 }, MVect_Z = new Vector { Z = -1000 }, Tol_X = 5, Tol_Z = 10 }
                            }
                        }
                    },
                    JointRange_Supervision = new JointRange_Supervision
                    {
                        Stop = StopModeType.Stop1.ToString(),
                        ValueSet = new[]
                        {
                            new ToolZoneValueSet { ValueSetID = 1, Input_ID = 2, JointRange = new[] { new JointRange { JointID = 1, LowerLimit = -90, UpperLimit = 90, AllowInside = true } } },
                            new ToolZoneValueSet { ValueSetID = 2, Input_ID = 3, JointRange = new[] { new JointRange { JointID = 2, LowerLimit = -10, UpperLimit = 45.25 } } }
                        }
                    },
                    JointRange_Monitor = new JointRange_Monitor
                    {
                        MValueSet = new[] { new MValueSet { ValueSetID = 1, Output_ID = 1, MJointRange = new[] { new MJointRange { JointID = 6, LowerLimit = -300, UpperLimit = 300 } } } }
                    },
                    Standstill_Supervision = new Standstill_Supervision
                    {
                        Stop = StopModeType.Quick_Stop.ToString(),
                        StandstillSet = new[]
                        {
                            new StandstillSet { ValueSetID = 1, Input_ID = 5, Standstill = new[] { new Standstill { JointID = 1, Tolerance = 0.5, Supervision = "enabled" } } },
                            new StandstillSet { ValueSetID = 2, Input_ID = 6, Standstill = new[] { new Standstill { JointID = 2, Tolerance = 1, Supervision = "disabled" } } }
                        }
                    },
                    Lowspeed_Monitor = new Lowspeed_Monitor
                    {
                        MLowspeedSet = new[] { new MLowspeedSet { ValueSetID = 1, Output_ID = 7, MLowspeed = new[] { new MLowspeed { JointID = 3, Tolerance = 2, Supervision = "enabled" } } } }
                    },
                    SyncCheck = new SyncCheck { Cycle = 24, MaxTimeLimit = 168, PreWarning = 2, PreWarningSpecified = true, SyncPosition = new[] { new SyncPosition { JointID = 1, JointValue = 0 } } },
                    BrakeCheck = new BrakeCheck { Cycle = 24, MaxSpeed = 250, Joint = new[] { new BrakeCheckJoint { JointID = 1, Deactivate = true } } }
                }
            };
        }

        /// <summary>
        /// Makes a triangle with corners (x,0), (x+1000,0) and (x,1000.3), using the id as both
        /// ZoneID and Input_ID. It is called with ids 1 and 3, so supervision has no zone 2; id 2
        /// belongs only to the monitored zone, which the report test tells apart.
        /// </summary>
        private static Zone CreateZone(int id, double x)
        {
            return new Zone
            {
                ZoneID = id, Input_ID = id, AllowInside = true, MaxSpeed = 1500, VertexCount = 3,
                Dimension_Z = new Dimension_Z { Pos_Z_lower = -100, Pos_Z_upper = 2000.125 },
                Pos = new[]
                {
                    new ZonePos { PosID = 1, Pos_X = x, Pos_Y = 0 },
                    new ZonePos { PosID = 2, Pos_X = x + 1000, Pos_Y = 0 },
                    new ZonePos { PosID = 3, Pos_X = x, Pos_Y = 1000.3 }
                },
                Range = new[] { new Range { JointID = 1, LowerLimit = -45, UpperLimit = 45 } }
            };
        }

        /// <summary>
        /// Serialize leaves the stream at its end, so the position is reset to 0 before reading.
        /// Without that reset Deserialize would see empty input, which the malformed-file test
        /// shows throws IOException.
        /// </summary>
        private static Seal WriteAndRead(Seal seal)
        {
            using (var stream = new MemoryStream())
            {
                seal.Serialize(stream);
                stream.Position = 0;
                return Seal.Deserialize(stream);
            }
        }

        /// <summary>
        /// Climbs parent directories until it finds the one holding SafeMove2AddIn.sln, then joins
        /// the given parts onto it. It expects the test output directory to lie under that
        /// repository root.
        /// </summary>
        private static string RepositoryPath(params string[] parts)
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "SafeMove2AddIn.sln")))
            {
                dir = dir.Parent;
            }
            var path = new List<string> { dir.FullName };
            path.AddRange(parts);
            return Path.Combine(path.ToArray());
        }

        [Fact]
        public void ConfigurationWrittenAndReadBackComparesEqual()
        {
            Seal original = CreateConfiguration();
            Seal readBack = WriteAndRead(original);

            Assert.True(ConfigurationComparer.AreEqual(original, readBack));
            // Zone order is kept on read-back (1 then 3), and 1000.3 comes back as the same
            // double.
            Assert.Equal(new[] { 1, 3 }, Array.ConvertAll(readBack.SafetyControllerUserData.ToolZone_Supervision.Zone, z => z.ZoneID));
            Assert.Equal(1000.3, readBack.SafetyControllerUserData.ToolZone_Supervision.Zone[1].Pos[2].Pos_Y);
            Assert.True(readBack.SafetyControllerUserData.ToolZone_Monitor.MZone[0].MinSpeedSpecified);
            Assert.False(readBack.SafetyControllerUserData.ToolZone_Monitor.MZone[0].IncludeElbowSpecified);
            Assert.Equal(2, readBack.SafetyControllerUserData.Standstill_Supervision.StandstillSet.Length);
            // A section that was never set stays null after reading, rather than being read back
            // as an empty object.
            Assert.Null(readBack.SafetyControllerUserData.OSR_Definition);
        }

        [Fact]
        public void ChangedValueComparesUnequal()
        {
            Seal readBack = WriteAndRead(CreateConfiguration());
            // Changing a single nested limit from 45.25 to 45.5 is enough for the comparer to
            // report a difference. The comparer treats a configuration against null as unequal,
            // and null against null as equal.
            readBack.SafetyControllerUserData.JointRange_Supervision.ValueSet[1].JointRange[0].UpperLimit = 45.5;

            Assert.False(ConfigurationComparer.AreEqual(CreateConfiguration(), readBack));
            Assert.False(ConfigurationComparer.AreEqual(CreateConfiguration(), null));
            Assert.True(ConfigurationComparer.AreEqual(null, null));
        }

        [Fact]
        public void ReportPinIsReadBackAndWrittenOnlyWhenSet()
        {
            Seal seal = CreateConfiguration();
            // PIN is an unsigned value that survives the round trip. A fresh configuration with no
            // PIN set writes no "PIN" text at all.
            seal.SafetyControllerUserData.PIN = 4711;
            Assert.Equal(4711u, WriteAndRead(seal).SafetyControllerUserData.PIN);

            using (var stream = new MemoryStream())
            {
                CreateConfiguration().Serialize(stream);
                Assert.DoesNotContain("PIN", Encoding.UTF8.GetString(stream.ToArray()));
            }
        }

        [Fact]
        public void MalformedFileIsRefusedWithIOException()
        {
            // The inputs are truncated XML, the wrong root element, empty input and an empty Seal.
            // Each one must surface as IOException, and a truncated Motor file must do the same.
            foreach (string text in new[] { "<Seal><SafetyControllerUserData>", "<Motor/>", "", "<Seal/>" })
            {
                using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(text)))
                {
                    Assert.Throws<IOException>(() => Seal.Deserialize(stream));
                }
            }
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes("<Motor><MotorCalibrations>")))
            {
                Assert.Throws<IOException>(() => Motor.Deserialize(stream));
            }
        }

        [Fact]
        public void CheckSumChangesWhenValueChanges()
        {
            // The seal is changed after the first write, so the second write reflects Pos_X 11
            // instead of 10. The checksum read back parses as an unsigned integer. It is the same
            // for identical configurations and differs after this one-value change.
            Seal seal = CreateConfiguration();
            string before = WriteAndRead(seal).CheckSumReadBack;
            seal.SafetyControllerUserData.ToolZone_Monitor.MZone[0].MPos[0].Pos_X = 11;
            string after = WriteAndRead(seal).CheckSumReadBack;

            Assert.True(uint.TryParse(before, out _));
            Assert.Equal(before, WriteAndRead(CreateConfiguration()).CheckSumReadBack);
            Assert.NotEqual(before, after);
        }

        [Fact]
        public void MotorCalibrationIsWrittenAndReadBack()
        {
            // A single calibration entry is written and read back with its joint, offset and flag
            // intact.
            var motor = new Motor();
            motor.MotorCalibrations.Add(new MotorCalib { JointID = 2, CalibrationOffset = 1.25, AbsoluteAccuracy = true });
            using (var stream = new MemoryStream())
            {
                motor.Serialize(stream);
                stream.Position = 0;
                MotorCalib calib = Assert.Single(Motor.Deserialize(stream).MotorCalibrations);
                Assert.Equal(2, calib.JointID);
                Assert.Equal(1.25, calib.CalibrationOffset);
                Assert.True(calib.AbsoluteAccuracy);
            }
        }

        [Fact]
        public void FactorySettingsAreRead()
        {
            // Reads the FactorySettings.xml shipped in the repository for version 1. It expects
            // config version 1.0.0, six joint limits and no tool zone supervision section.
            using (var stream = File.OpenRead(RepositoryPath("src", "SafeMove2AddIn", "Versions", "1", "FactorySettings.xml")))
            {
                Seal seal = Seal.Deserialize(stream);
                Assert.Equal("1.0.0", seal.SafetyControllerUserData.PSC_ConfigVersion);
                Assert.Equal(6, seal.SafetyControllerUserData.Robot.Joint_Limits.Joint_Limit.Length);
                Assert.Null(seal.SafetyControllerUserData.ToolZone_Supervision);
            }
        }

        [Fact]
        public void StyleSheetMakesReportWithZoneAndPin()
        {
            // The stylesheet holds the placeholder XXXX, which is replaced with the PIN before it
            // is loaded. Asserting that the placeholder exists keeps the replacement from silently
            // doing nothing.
            string styleSheet = File.ReadAllText(RepositoryPath("src", "SafeMove2AddIn", "Versions", "1", "xsl", "SafeMoveStyleSheet.xsl"));
            Assert.Contains("XXXX", styleSheet);

            var transform = new XslCompiledTransform();
            transform.Load(XmlReader.Create(new StringReader(styleSheet.Replace("XXXX", "4711"))));
            using (var configuration = new MemoryStream())
            using (var html = new MemoryStream())
            {
                CreateConfiguration().Serialize(configuration);
                configuration.Position = 0;
                // Transforms the serialized configuration into an HTML report. The report must
                // show the substituted PIN, labels for safe zone 3 and monitored zone 2, and the
                // coordinate 1000.3.
                transform.Transform(XmlReader.Create(configuration), null, html);
                string report = Encoding.UTF8.GetString(html.ToArray());

                Assert.Contains("4711", report);
                Assert.Contains("Safe tool zone 3", report);
                Assert.Contains("Monitored tool zone 2", report);
                Assert.Contains("1000.3", report);
            }
        }
    }
}
