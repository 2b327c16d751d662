using SafeMoveConfigurations.Versions._1;

namespace SafeMoveConfigurations
{
    /// <summary>
    /// Compares SafeMove configurations by value.
    /// </summary>
    public static class ConfigurationComparer
    {
        /// <summary>
        /// True when both configurations hold the same data: their serialized user data are equal.
        /// The checksum read back from the controller is not part of the data.
        /// </summary>
        public static bool AreEqual(Seal a, Seal b)
        {
            if (a == null || b == null)
            {
                return a == b;
            }
            return Seal.ToXml(a.SafetyControllerUserData) == Seal.ToXml(b.SafetyControllerUserData);
        }
    }
}
