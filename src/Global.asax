<%@ Application Language="C#" Inherits="Ralrolio.Evolution.WCF.Server.Global" %>
