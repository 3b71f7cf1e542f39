<?xml version="1.0" encoding="utf-8"?>
<!-- The error report (Log/*.XML) as rows of the table of the mail that VisualApplet.SendErrorMessage sends. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" omit-xml-declaration="yes" />
  <xsl:template match="/ERROR">
    <tr><td style="background-color:#DDDDDD;"><xsl:value-of select="@title" /></td></tr>
    <xsl:for-each select="@*">
      <tr><td><xsl:value-of select="name()" />: <xsl:value-of select="." /></td></tr>
    </xsl:for-each>
    <xsl:for-each select="*">
      <tr><td style="background-color:#DDDDDD;"><xsl:value-of select="name()" /></td></tr>
      <tr><td><pre><xsl:for-each select="descendant-or-self::*/@*"><xsl:value-of select="name()" />: <xsl:value-of select="." /><xsl:text>&#10;</xsl:text></xsl:for-each><xsl:value-of select="." /></pre></td></tr>
    </xsl:for-each>
  </xsl:template>
</xsl:stylesheet>
