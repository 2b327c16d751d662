namespace SafeMoveConfigurations.Versions._1
{
    /// <summary>
    /// Stop modes; written by name into the configuration's Stop values.
    /// </summary>
    public enum StopModeType
    {
        NONE,
        Stop0,
        Stop1,
        PROTECTIVE,
        Protective,
        Protective_stop,
        Quick_Stop
    }

    public enum SafeMoveVersion
    {
        SafeMove10 = 10,
        MIN_VAL = SafeMove10,
        SafeMove11 = 11,
        v1p1 = SafeMove11,
        MAX_VAL = SafeMove11
    }

    /// <summary>
    /// RobotWare options of a SafeMove 1 safety controller.
    /// </summary>
    public enum SafetyControllerOption
    {
        SafeMoveSupervise100,
        SafeMoveSMAXApp100,
        SafeMoveModernized100,
        SafeMoveSBOTApp100
    }
}
