// Stand-in for the app's backend: a small ASP.NET Core server on 127.0.0.1 keeping users, cars and orders in a JSON file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ServerStandIn
{
    public class BackendServer
    {
        static readonly string[] Ids = { "OrderId", "PurchaseToken", "ProductId" };
        static readonly string[] CarFields = { "VIN", "Variant", "ZB", "SGBD", "XWE", "Compatibility", "Uptodate", "FlashMode", "CodingBackup", "Coding", "Fingerprint", "PartNo", "SerialNo" };
        static readonly string[] UpdateFields = { "Variant", "ZB", "SGBD", "XWE", "Uptodate", "FlashMode", "Fingerprint", "PartNo", "SerialNo" };
        static readonly string[] CodingFields = { "CodingBackup", "Coding" };
        static readonly string[] Credits = { "RedeemableESeries", "RedeemableFSeries" };

        readonly string _file;
        readonly int _port;
        readonly JObject _data;
        WebApplication _app;

        public BackendServer(string dataFile, int port)
        {
            _file = dataFile;
            _port = port;
            _data = JObject.Parse(File.ReadAllText(dataFile));
            _data["Users"] ??= new JArray();
            _data["Orders"] ??= new JArray();
            foreach (var u in Users)
                u["Cars"] ??= new JArray();
        }

        public void Start()
        {
            var builder = WebApplication.CreateEmptyBuilder(new WebApplicationOptions());
            builder.WebHost.UseKestrelCore().ConfigureKestrel(o => o.Listen(IPAddress.Loopback, _port));
            builder.Services.AddRoutingCore();
            _app = builder.Build();
            _app.UseRouting();
            _app.MapPost("/{type}/{method}", async (HttpContext ctx, string type, string method) =>
            {
                var body = await new StreamReader(ctx.Request.Body).ReadToEndAsync();
                var req = body.Trim().Length > 0 ? JObject.Parse(body) : new JObject();
                JObject result;
                lock (_data)
                    result = type == "User" ? Handle(method, req) : null;
                Console.WriteLine($"[server] POST /{type}/{method} -> {(result == null ? "404" : result["Success"]?.ToString() ?? "ok")}");
                return result == null ? Results.NotFound() : Results.Text(result.ToString(Formatting.None), "application/json");
            });
            _app.StartAsync().GetAwaiter().GetResult();
        }

        public void Stop()
        {
            _app.StopAsync().GetAwaiter().GetResult();
            _app.DisposeAsync().AsTask().GetAwaiter().GetResult();
        }

        internal void WaitForShutdown() => _app.WaitForShutdown();

        JObject Handle(string method, JObject req)
        {
            switch (method)
            {
                case "Login": return Login(req);
                case "Verify": return Verify(req);
                case "Purchase": return Purchase(req);
                case "Update": return Saved(Store(req, UpdateFields));
                case "Coding": return Saved(Store(req, CodingFields));
                case "Sync": return Sync(req);
                case "Redeem": return Redeem(req);
                case "Build": return new JObject { ["Build"] = _data["Build"], ["MinBuild"] = _data["MinBuild"] };
            }
            return null;
        }

        IEnumerable<JObject> Users => _data["Users"].Children<JObject>();
        JArray Orders => (JArray)_data["Orders"];

        static string S(JToken t, string name) => (string)t[name];

        static void Copy(JObject from, JObject to, IEnumerable<string> fields)
        {
            foreach (var f in fields)
                if (from[f] != null)
                    to[f] = from[f];
        }

        JObject UserByKey(JObject req) => string.IsNullOrEmpty(S(req, "Key")) ? null : Users.FirstOrDefault(u => S(u, "Key") == S(req, "Key"));

        JObject Order(JObject req) => Orders.Children<JObject>().FirstOrDefault(o => Ids.All(i => !string.IsNullOrEmpty(S(req, i)) && S(o, i) == S(req, i)));

        void Save() => File.WriteAllText(_file, _data.ToString(Formatting.Indented));

        JObject Saved(bool ok)
        {
            if (ok)
                Save();
            return new JObject { ["Success"] = ok };
        }

        JObject Login(JObject req)
        {
            string email = S(req, "Email"), key = S(req, "Key"), pw = S(req, "Password");
            var byKey = pw == null && !string.IsNullOrEmpty(key);
            var u = Users.FirstOrDefault(x => string.Equals(S(x, "Email"), email, StringComparison.OrdinalIgnoreCase)
                && (byKey ? S(x, "Key") == key : !string.IsNullOrEmpty(pw) && string.Equals(S(x, "Password"), pw, StringComparison.OrdinalIgnoreCase)));
            if (u == null)
                return new JObject { ["Success"] = false };
            var r = new JObject { ["Success"] = true };
            Copy(u, r, Credits.Concat(new[] { "Key", "Id", "Email", "Name" }));
            r["Payloads"] = u["Cars"];
            r["Provisions"] = new JArray(u["Cars"].Select(c => c["VIN"]));
            return r;
        }

        JObject Verify(JObject req)
        {
            var list = new JArray();
            foreach (JObject p in req["Payloads"] ?? new JArray())
            {
                var o = Order(p);
                var r = new JObject { ["Success"] = o == null ? 2 : 1 };
                Copy(p, r, Ids.Append("VIN"));
                if (o != null)
                    Copy(o, r, CarFields.Append("Updated"));
                list.Add(r);
            }
            return new JObject { ["Payloads"] = list };
        }

        JObject Purchase(JObject req)
        {
            var vin = S(req, "VIN");
            var old = Orders.Children<JObject>().FirstOrDefault(o => S(o, "OrderId") == S(req, "OrderId"));
            if (string.IsNullOrEmpty(vin) || Ids.Any(i => string.IsNullOrEmpty(S(req, i))) || (old != null && S(old, "VIN") != vin))
                return new JObject { ["Success"] = false };
            if (old == null)
            {
                var o = new JObject();
                Copy(req, o, Ids.Concat(CarFields));
                o["Purchased"] = req["Purchased"] ?? DateTime.UtcNow;
                o["Updated"] = DateTime.UtcNow;
                Orders.Add(o);
                Save();
            }
            var r = new JObject { ["Success"] = true };
            Copy(req, r, Ids.Append("VIN"));
            return r;
        }

        // An order's data is stored only for its own VIN; a key's data only for a car already on that account.
        bool Store(JObject req, string[] fields)
        {
            var vin = S(req, "VIN");
            var o = Order(req);
            var car = o != null ? (S(o, "VIN") == vin ? o : null) : UserByKey(req)?["Cars"].Children<JObject>().FirstOrDefault(c => S(c, "VIN") == vin);
            if (car == null)
                return false;
            Copy(req, car, fields);
            car["Updated"] = DateTime.UtcNow;
            return true;
        }

        JObject Sync(JObject req)
        {
            var items = req["Payloads"]?.Children<JObject>().ToList() ?? new List<JObject>();
            var vins = new JArray(items.Where(p => Store(p, UpdateFields)).Select(p => p["VIN"]));
            if (vins.Count > 0)
                Save();
            return new JObject { ["Success"] = vins.Count == items.Count, ["Payloads"] = vins };
        }

        JObject Redeem(JObject req)
        {
            var u = UserByKey(req);
            if (u == null)
                return new JObject { ["Success"] = false };
            var series = (int?)req["VehicleSeries"];
            var field = series == 0 ? Credits[0] : series == 1 ? Credits[1] : null;
            var vin = S(req, "VIN");
            var cars = (JArray)u["Cars"];
            var owned = cars.Any(c => S(c, "VIN") == vin);
            var ok = !string.IsNullOrEmpty(vin) && (owned || (field != null && ((int?)u[field] ?? 0) > 0));
            if (ok && !owned)
            {
                u[field] = (int)u[field] - 1;
                var car = new JObject();
                Copy(req, car, CarFields);
                car["Updated"] = DateTime.UtcNow;
                cars.Add(car);
                Save();
            }
            var r = new JObject { ["Success"] = ok, ["VIN"] = vin, ["Key"] = u["Key"] };
            Copy(u, r, Credits);
            return r;
        }
    }
}
