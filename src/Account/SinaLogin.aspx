<%@ Page Language="C#" AutoEventWireup="true" CodeFile="SinaLogin.aspx.cs" Inherits="Account_SinaLogin" %>
