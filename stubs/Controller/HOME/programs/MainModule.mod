MODULE MainModule
    ! Sample program of the stand-in for the robot controller, task T_ROB1.
    !
    ! main paints a panel: it goes home, calls paintPanel, and goes home again.
    !
    ! calib is NOT called by main. It holds positions for the two data modifiers; to use it,
    ! put the cursor on a line inside calib, set the program pointer there (PP to cursor) and
    ! step with F5 (forward). Each move puts the robot at its robtarget:
    ! - pTcp1..pTcp3 (tool0): three flange orientations putting the flange point [0,0,150] at world
    !   [1200,0,500]; pTcp4: pTcp3 moved 100 mm back along flange z (elongator Z). Teach them as the
    !   4 points of "Define tool" (tGun, method TCP and Z); the tool frame is [[0,0,150],[1,0,0,0]].
    ! - pUserX1, pUserX2, pUserY1 (tool0): two points on the X axis and one on the Y side of a
    !   user frame with origin [900,-400,300], turned 30 degrees about world Z. Teach them as
    !   X1, X2, Y1 of "Measure work object" (wobjTable); the user frame found is
    !   [[900,-400,300],[0.965926,0,0,0.258819]].

    PERS tooldata tGun := [TRUE,[[0,0,100],[1,0,0,0]],[2.5,[0,0,60],[1,0,0,0],0,0,0]];
    PERS tooldata tPen := [TRUE,[[10,0,120],[1,0,0,0]],[0.5,[0,0,50],[1,0,0,0],0,0,0]];
    PERS wobjdata wobjTable := [FALSE,TRUE,"",[[900,-400,300],[1,0,0,0]],[[0,0,0],[1,0,0,0]]];
    PERS wobjdata wobjPanel := [FALSE,TRUE,"",[[1000,200,400],[1,0,0,0]],[[50,50,0],[1,0,0,0]]];

    CONST num nStrokes := 3;
    VAR num nCycle := 0;
    VAR bool bDone := FALSE;
    PERS bool bPaintOn := TRUE;
    VAR string sStatus := "Idle";
    CONST string sPanel := "Panel A";

    CONST robtarget pHome := [[1000,0,1000],[0,0,1,0],[0,0,0,0],[9E+09,9E+09,9E+09,9E+09,9E+09,9E+09]];
    CONST robtarget pStart := [[0,0,100],[0,0,1,0],[0,0,0,0],[9E+09,9E+09,9E+09,9E+09,9E+09,9E+09]];
    CONST robtarget pStroke1 := [[0,0,20],[0,0,1,0],[0,0,0,0],[9E+09,9E+09,9E+09,9E+09,9E+09,9E+09]];
    CONST robtarget pStroke2 := [[400,0,20],[0,0,1,0],[0,0,0,0],[9E+09,9E+09,9E+09,9E+09,9E+09,9E+09]];
    CONST robtarget pStroke3 := [[400,100,20],[0,0,1,0],[0,0,0,0],[9E+09,9E+09,9E+09,9E+09,9E+09,9E+09]];
    CONST robtarget pStroke4 := [[0,100,20],[0,0,1,0],[0,0,0,0],[9E+09,9E+09,9E+09,9E+09,9E+09,9E+09]];

    CONST robtarget pTcp1 := [[1200,0,650],[0,0,1,0],[0,0,0,0],[9E+09,9E+09,9E+09,9E+09,9E+09,9E+09]];
    CONST robtarget pTcp2 := [[1200,-86.04,622.87],[0,0,0.953717,0.300706],[0,0,0,0],[9E+09,9E+09,9E+09,9E+09,9E+09,9E+09]];
    CONST robtarget pTcp3 := [[1103.58,0,614.91],[0.34202,0,0.939693,0],[0,0,0,0],[9E+09,9E+09,9E+09,9E+09,9E+09,9E+09]];
    CONST robtarget pTcp4 := [[1039.3,0,691.51],[0.34202,0,0.939693,0],[0,0,0,0],[9E+09,9E+09,9E+09,9E+09,9E+09,9E+09]];
    CONST robtarget pUserX1 := [[986.6,-350,300],[0,0,1,0],[0,0,0,0],[9E+09,9E+09,9E+09,9E+09,9E+09,9E+09]];
    CONST robtarget pUserX2 := [[1246.41,-200,300],[0,0,1,0],[0,0,0,0],[9E+09,9E+09,9E+09,9E+09,9E+09,9E+09]];
    CONST robtarget pUserY1 := [[775,-183.49,300],[0,0,1,0],[0,0,0,0],[9E+09,9E+09,9E+09,9E+09,9E+09,9E+09]];

    PROC main()
        sStatus := "Painting";
        nCycle := nCycle + 1;
        MoveJ pHome, v1000, z50, tool0\WObj:=wobj0;
        paintPanel;
        MoveJ pHome, v1000, fine, tool0\WObj:=wobj0;
        bDone := TRUE;
        sStatus := "Done";
    ENDPROC

    PROC paintPanel()
        ! The strokes are given in the frame of wobjPanel, with the TCP of tGun.
        MoveJ pStart, v500, z10, tGun\WObj:=wobjPanel;
        MoveL pStroke1, v100, fine, tGun\WObj:=wobjPanel;
        MoveL pStroke2, v100, fine, tGun\WObj:=wobjPanel;
        MoveL pStroke3, v100, fine, tGun\WObj:=wobjPanel;
        MoveL pStroke4, v100, fine, tGun\WObj:=wobjPanel;
        MoveL pStart, v500, fine, tGun\WObj:=wobjPanel;
    ENDPROC

    PROC calib()
        ! Tool: one point in three poses, then elongator Z.
        MoveJ pTcp1, v100, fine, tool0\WObj:=wobj0;
        MoveJ pTcp2, v100, fine, tool0\WObj:=wobj0;
        MoveJ pTcp3, v100, fine, tool0\WObj:=wobj0;
        MoveJ pTcp4, v100, fine, tool0\WObj:=wobj0;
        ! Work object: user frame points X1, X2 and Y1.
        MoveL pUserX1, v100, fine, tool0\WObj:=wobj0;
        MoveL pUserX2, v100, fine, tool0\WObj:=wobj0;
        MoveL pUserY1, v100, fine, tool0\WObj:=wobj0;
    ENDPROC
ENDMODULE
