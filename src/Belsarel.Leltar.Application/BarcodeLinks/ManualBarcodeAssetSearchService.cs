namespace Belsarel.Leltar.Application.BarcodeLinks;
