<%@ WebHandler Language="C#" Class="com.calsabex.plugins.external.kaseya.Webpages.SOLVEREN.SE_Profiles_Uploader" %>
