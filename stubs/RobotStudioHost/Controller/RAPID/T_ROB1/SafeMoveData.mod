MODULE SafeMoveData
    ! The tooldata of the tool Gripper (TCP 150 mm along the flange Z, 1 kg).
    PERS tooldata tGripper:=[TRUE,[[0,0,150],[1,0,0,0]],[1,[0,0,75],[1,0,0,0],0,0,0]];
    ! The points of tool 0 (mm, in flange coordinates), read by the tool import.
    CONST pos posPSCTool0{4}:=[[40,40,150],[40,-40,150],[-40,-40,150],[-40,40,150]];
    ! The corners of safe tool zone 1 (mm, in task frame coordinates), read by the zone import.
    CONST robtarget pSTZ_Set_1_Pos_1:=[[300,-300,0],[0,0,1,0],[0,0,0,0],[9E+09,9E+09,9E+09,9E+09,9E+09,9E+09]];
    CONST robtarget pSTZ_Set_1_Pos_2:=[[800,-300,0],[0,0,1,0],[0,0,0,0],[9E+09,9E+09,9E+09,9E+09,9E+09,9E+09]];
    CONST robtarget pSTZ_Set_1_Pos_3:=[[800,300,1000],[0,0,1,0],[0,0,0,0],[9E+09,9E+09,9E+09,9E+09,9E+09,9E+09]];
    CONST robtarget pSTZ_Set_1_Pos_4:=[[300,300,1000],[0,0,1,0],[0,0,0,0],[9E+09,9E+09,9E+09,9E+09,9E+09,9E+09]];
    ! The unused corners hold -9999.
    CONST robtarget pSTZ_Set_1_Pos_5:=[[-9999,-9999,0],[0,0,1,0],[0,0,0,0],[9E+09,9E+09,9E+09,9E+09,9E+09,9E+09]];
    CONST robtarget pSTZ_Set_1_Pos_6:=[[-9999,-9999,0],[0,0,1,0],[0,0,0,0],[9E+09,9E+09,9E+09,9E+09,9E+09,9E+09]];
    CONST robtarget pSTZ_Set_1_Pos_7:=[[-9999,-9999,0],[0,0,1,0],[0,0,0,0],[9E+09,9E+09,9E+09,9E+09,9E+09,9E+09]];
    CONST robtarget pSTZ_Set_1_Pos_8:=[[-9999,-9999,0],[0,0,1,0],[0,0,0,0],[9E+09,9E+09,9E+09,9E+09,9E+09,9E+09]];
ENDMODULE
