<%@ WebHandler Language="C#" Class="com.calsabex.plugins.external.pridavex.Webpages.SOLVEREN.SE_Profiles_Uploader" %>
