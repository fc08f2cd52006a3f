/*
 * A handler maps an HttpListenerContext to an action object that exposes Excecute.
 */
using System.Net;
using UnityEngine;

public interface IAPIRequestHandler
{
    IAPIRequestAction HandleRequest(HttpListenerContext context);
}

public interface IAPIRequestAction
{
    void Excecute();
}
