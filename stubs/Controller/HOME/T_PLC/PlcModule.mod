MODULE PlcModule
    ! Sample program of the stand-in for the robot controller, task T_PLC (no robot).
    ! main counts its cycles and waits a little in each.

    VAR num nTicks := 0;
    CONST num nPeriod := 0.1;
    PERS bool bPlcRun := TRUE;

    PROC main()
        nTicks := nTicks + 1;
        WaitTime nPeriod;
    ENDPROC
ENDMODULE
