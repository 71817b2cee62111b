// Stand-in for the app's file store (Amazon S3, reached path-style at the server's base address):
// the calls AWSSDK.S3 makes for the app's bucket. Bucket exists/create/delete, put object (plain
// or aws-chunked body, as the SDK streams it over http) and get object; the bytes are kept in
// memory. Objects are public-read, as the app uploads them, so a get needs no signature.
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace ParkingServer;

public static class S3Endpoints
{
    const string Bucket = "parking-files";

    public static void Map(WebApplication app, State state)
    {
        lock (state.Gate)
            state.Buckets.Add(Bucket);

        app.MapMethods("/" + Bucket, new[] { "GET", "HEAD" }, () =>
        {
            lock (state.Gate)
            {
                if (!state.Buckets.Contains(Bucket))
                    return Error(404, "NoSuchBucket");
                return Results.Text("<?xml version=\"1.0\" encoding=\"UTF-8\"?><ListBucketResult><Name>" + Bucket + "</Name></ListBucketResult>", "application/xml");
            }
        });

        app.MapPut("/" + Bucket, () =>
        {
            lock (state.Gate)
                return state.Buckets.Add(Bucket) ? Results.Ok() : Error(409, "BucketAlreadyOwnedByYou");
        });

        app.MapDelete("/" + Bucket, () =>
        {
            lock (state.Gate)
            {
                if (state.StoredFiles.Keys.Any(k => k.StartsWith(Bucket + "/")))
                    return Error(409, "BucketNotEmpty");
                state.Buckets.Remove(Bucket);
                return Results.NoContent();
            }
        });

        app.MapPut("/" + Bucket + "/{**key}", async (HttpRequest request, HttpResponse response, string key) =>
        {
            using var buffer = new MemoryStream();
            await request.Body.CopyToAsync(buffer);
            byte[] body = IsChunked(request) ? Unchunk(buffer.ToArray()) : buffer.ToArray();
            lock (state.Gate)
            {
                if (!state.Buckets.Contains(Bucket))
                    return Error(404, "NoSuchBucket");
                state.StoredFiles[Bucket + "/" + key] = body;
            }
            response.Headers.ETag = ETag(body);
            return Results.Ok();
        });

        app.MapMethods("/" + Bucket + "/{**key}", new[] { "GET", "HEAD" }, (HttpResponse response, string key) =>
        {
            byte[] body;
            lock (state.Gate)
            {
                if (!state.StoredFiles.TryGetValue(Bucket + "/" + key, out body))
                    return Error(404, "NoSuchKey");
            }
            response.Headers.ETag = ETag(body);
            response.Headers.LastModified = DateTime.UtcNow.ToString("R", CultureInfo.InvariantCulture);
            return Results.Bytes(body, ContentType(key));
        });
    }

    static IResult Error(int status, string code) =>
        Results.Text("<?xml version=\"1.0\" encoding=\"UTF-8\"?><Error><Code>" + code + "</Code><Message>" + code + "</Message></Error>",
            "application/xml", statusCode: status);

    static bool IsChunked(HttpRequest request) =>
        request.Headers["x-amz-content-sha256"].ToString().StartsWith("STREAMING-", StringComparison.Ordinal)
        || request.Headers.ContentEncoding.ToString().Contains("aws-chunked");

    /// <summary>
    /// Joins the data of an aws-chunked body: "size-in-hex[;chunk-signature=...]\r\n", the data,
    /// "\r\n", until a chunk of size 0 (trailers after it are dropped).
    /// </summary>
    static byte[] Unchunk(byte[] body)
    {
        using var data = new MemoryStream();
        int at = 0;
        while (at < body.Length)
        {
            int lineEnd = IndexOf(body, at);
            if (lineEnd < 0)
                break;
            string header = Encoding.ASCII.GetString(body, at, lineEnd - at);
            int size = int.Parse(header.Split(';')[0].Trim(), NumberStyles.HexNumber);
            at = lineEnd + 2;
            if (size == 0)
                break;
            data.Write(body, at, size);
            at += size + 2;
        }
        return data.ToArray();
    }

    static int IndexOf(byte[] body, int from)
    {
        for (int i = from; i + 1 < body.Length; i++)
        {
            if (body[i] == '\r' && body[i + 1] == '\n')
                return i;
        }
        return -1;
    }

    static string ETag(byte[] body) => "\"" + Convert.ToHexString(MD5.HashData(body)).ToLowerInvariant() + "\"";

    static string ContentType(string key)
    {
        switch (Path.GetExtension(key).ToLowerInvariant())
        {
            case ".jpg":
            case ".jpeg": return "image/jpeg";
            case ".png": return "image/png";
            case ".pdf": return "application/pdf";
            default: return "application/octet-stream";
        }
    }
}
