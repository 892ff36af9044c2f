<%@ WebHandler Language="C#" Class="com.calsabex.plugins.external.kaseya.Webpages.SOLVEREN.SE_Alerts_Save" %>
