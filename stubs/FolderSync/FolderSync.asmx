<%@ WebService Language="C#" Class="FolderSync.FolderSyncService" %>
