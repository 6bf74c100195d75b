<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Default.aspx.cs" Inherits="JaltaLix.Default" ValidateRequest="false" %>
<form id="form1" runat="server"></form>
