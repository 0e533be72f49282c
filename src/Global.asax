<%@ Application Codebehind="Global.asax.cs" Inherits="ParkingSystem.MvcApplication" Language="C#" %>
