// Stands in for the backend API and sign-in server: start it with `dotnet run --project stubs/ClaimsManagement.Server`.
ClaimsManagement.Server.ServerApp.Build(args).Run();
