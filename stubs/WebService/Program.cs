// Starts the stand-in web service: dotnet run --project stubs/WebService -- PORT [DATA_FILE]
using WebService;

string port = args.Length > 0 ? args[0] : "5080";
string dataFile = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "data.json");
var app = DrugService.Create("http://127.0.0.1:" + port, dataFile);
app.Run();
