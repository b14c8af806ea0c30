// Verbos HTTP que usa ApiController
public enum RequestType
{
    GET,
    POST
}
