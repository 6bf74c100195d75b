<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="src/Default.aspx.cs" Inherits="JaltaLix.Default" ValidateRequest="false" %>
<form id="form1" runat="server"></form>
