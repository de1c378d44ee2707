<%@ WebService Language="C#" Class="com.lordevan.Rows.XInternetWebService" %>
