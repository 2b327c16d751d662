<?xml version="1.0" encoding="utf-8"?>
<!-- SafeMove 1 configuration report. The add-in replaces the text XXXX by the report's PIN code. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="yes"/>

  <xsl:template match="/Seal">
    <xsl:variable name="d" select="SafetyControllerUserData"/>
    <html>
      <head>
        <title>SafeMove configuration report</title>
        <style>table { border-collapse: collapse; margin-bottom: 8px } th, td { border: 1px solid #888; padding: 2px 6px }</style>
      </head>
      <body>
        <h1>SafeMove configuration report</h1>
        <p>Configuration version <xsl:value-of select="$d/PSC_ConfigVersion"/>, hardware version <xsl:value-of select="$d/PSC_HWVersion"/></p>
        <p>PIN code: <b>XXXX</b></p>

        <h2>Robot</h2>
        <xsl:call-template name="table"><xsl:with-param name="rows" select="$d/Robot"/></xsl:call-template>
        <xsl:call-template name="table"><xsl:with-param name="rows" select="$d/Robot/Robot_Baseframe"/></xsl:call-template>
        <xsl:call-template name="table"><xsl:with-param name="rows" select="$d/Robot/Joint_Limits/Joint_Limit/*"/></xsl:call-template>

        <xsl:for-each select="$d/Single/*">
          <h2>External axis <xsl:value-of select="SingleName"/></h2>
          <xsl:call-template name="table"><xsl:with-param name="rows" select="."/></xsl:call-template>
          <xsl:call-template name="table"><xsl:with-param name="rows" select="Joint_Limits/Joint_Limit/*"/></xsl:call-template>
        </xsl:for-each>

        <h2>Tools</h2>
        <xsl:call-template name="table"><xsl:with-param name="rows" select="$d/Flange_Super_Pose/*"/></xsl:call-template>

        <h2>Safe axes speed</h2>
        <xsl:call-template name="table"><xsl:with-param name="rows" select="$d/Speed_Supervision/JointSpeed_Supervision"/></xsl:call-template>
        <xsl:call-template name="table"><xsl:with-param name="rows" select="$d/Speed_Supervision/JointSpeed_Supervision/JointSpeed/*"/></xsl:call-template>
        <h2>Safe tool speed</h2>
        <xsl:call-template name="table"><xsl:with-param name="rows" select="$d/Speed_Supervision/Flange_Supervision"/></xsl:call-template>

        <h2>Safe tool zones</h2>
        <xsl:call-template name="table"><xsl:with-param name="rows" select="$d/ToolZone_Supervision"/></xsl:call-template>
        <xsl:for-each select="$d/ToolZone_Supervision/Zone/*">
          <h3>Safe tool zone <xsl:value-of select="ZoneID"/></h3>
          <xsl:call-template name="zone">
            <xsl:with-param name="vertices" select="Pos/*"/>
            <xsl:with-param name="ranges" select="Range/*"/>
          </xsl:call-template>
        </xsl:for-each>

        <h2>Monitored tool zones</h2>
        <xsl:for-each select="$d/ToolZone_Monitor/MZone/*">
          <h3>Monitored tool zone <xsl:value-of select="ZoneID"/></h3>
          <xsl:call-template name="zone">
            <xsl:with-param name="vertices" select="MPos/*"/>
            <xsl:with-param name="ranges" select="MRange/*"/>
          </xsl:call-template>
        </xsl:for-each>

        <h2>Safe axes ranges</h2>
        <xsl:call-template name="table"><xsl:with-param name="rows" select="$d/JointRange_Supervision"/></xsl:call-template>
        <xsl:for-each select="$d/JointRange_Supervision/ValueSet/*">
          <h3>Safe axes range <xsl:value-of select="ValueSetID"/></h3>
          <xsl:call-template name="set"><xsl:with-param name="joints" select="JointRange/*"/></xsl:call-template>
        </xsl:for-each>

        <h2>Monitored axes ranges</h2>
        <xsl:for-each select="$d/JointRange_Monitor/MValueSet/*">
          <h3>Monitored axes range <xsl:value-of select="ValueSetID"/></h3>
          <xsl:call-template name="set"><xsl:with-param name="joints" select="MJointRange/*"/></xsl:call-template>
        </xsl:for-each>

        <h2>Safe standstills</h2>
        <xsl:call-template name="table"><xsl:with-param name="rows" select="$d/Standstill_Supervision"/></xsl:call-template>
        <xsl:for-each select="$d/Standstill_Supervision/StandstillSet/*">
          <h3>Safe standstill <xsl:value-of select="ValueSetID"/></h3>
          <xsl:call-template name="set"><xsl:with-param name="joints" select="Standstill/*"/></xsl:call-template>
        </xsl:for-each>

        <h2>Monitored standstills</h2>
        <xsl:for-each select="$d/Lowspeed_Monitor/MLowspeedSet/*">
          <h3>Monitored standstill <xsl:value-of select="ValueSetID"/></h3>
          <xsl:call-template name="set"><xsl:with-param name="joints" select="MLowspeed/*"/></xsl:call-template>
        </xsl:for-each>

        <h2>Operational safety range</h2>
        <xsl:call-template name="table"><xsl:with-param name="rows" select="$d/OSR_Definition/OSR/*"/></xsl:call-template>

        <h2>Synchronization</h2>
        <xsl:call-template name="set">
          <xsl:with-param name="joints" select="$d/SyncCheck/SyncPosition/*"/>
          <xsl:with-param name="set" select="$d/SyncCheck"/>
        </xsl:call-template>

        <h2>Cyclic brake check</h2>
        <xsl:call-template name="set">
          <xsl:with-param name="joints" select="$d/BrakeCheck/Joint/*"/>
          <xsl:with-param name="set" select="$d/BrakeCheck"/>
        </xsl:call-template>

        <p>Checksum: <xsl:value-of select="CheckSumReadBack"/></p>
      </body>
    </html>
  </xsl:template>

  <!-- A zone (the context node): its values, height, vertices (mm), axes ranges and tool orientation. -->
  <xsl:template name="zone">
    <xsl:param name="vertices"/>
    <xsl:param name="ranges"/>
    <xsl:call-template name="table"><xsl:with-param name="rows" select="."/></xsl:call-template>
    <xsl:call-template name="table"><xsl:with-param name="rows" select="Dimension_Z | MDimension_Z"/></xsl:call-template>
    <xsl:call-template name="table"><xsl:with-param name="rows" select="$vertices"/></xsl:call-template>
    <xsl:call-template name="table"><xsl:with-param name="rows" select="$ranges"/></xsl:call-template>
    <xsl:for-each select="ToolOrient | MToolOrient">
      <xsl:call-template name="table"><xsl:with-param name="rows" select="."/></xsl:call-template>
      <xsl:call-template name="table"><xsl:with-param name="rows" select="*[*]"/></xsl:call-template>
    </xsl:for-each>
  </xsl:template>

  <!-- A set of joint values: the set's own values, then one row per joint. -->
  <xsl:template name="set">
    <xsl:param name="joints"/>
    <xsl:param name="set" select="."/>
    <xsl:call-template name="table"><xsl:with-param name="rows" select="$set"/></xsl:call-template>
    <xsl:call-template name="table"><xsl:with-param name="rows" select="$joints"/></xsl:call-template>
  </xsl:template>

  <!-- One table row per node; one column per simple value of the first node. -->
  <xsl:template name="table">
    <xsl:param name="rows"/>
    <xsl:if test="$rows">
      <table>
        <tr>
          <xsl:for-each select="$rows[1]/*[not(*)]"><th><xsl:value-of select="local-name()"/></th></xsl:for-each>
        </tr>
        <xsl:for-each select="$rows">
          <xsl:variable name="row" select="."/>
          <tr>
            <xsl:for-each select="$rows[1]/*[not(*)]">
              <xsl:variable name="n" select="local-name()"/>
              <td><xsl:value-of select="$row/*[local-name() = $n]"/></td>
            </xsl:for-each>
          </tr>
        </xsl:for-each>
      </table>
    </xsl:if>
  </xsl:template>
</xsl:stylesheet>
