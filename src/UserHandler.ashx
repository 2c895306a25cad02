<%@ WebHandler Language="C#" Class="EasyUIDemo.UserHandler" %>
