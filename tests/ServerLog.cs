/*
 * Gathers formatted log messages in one static list that tests read as a snapshot. The one
 * instance is both provider and logger for every category, and it reports Information and above as
 * enabled.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;

/// <summary>The service replacement's log lines (its mail among them), kept for the tests to read.</summary>
public sealed class ServerLog : ILoggerProvider, ILogger
{
	public static readonly ServerLog Provider = new ServerLog();
	static readonly List<string> lines = new List<string>();

	public static string[] Lines { get { lock (lines) return lines.ToArray(); } }

	public ILogger CreateLogger(string categoryName) => this;

	public IDisposable BeginScope<TState>(TState state) where TState : notnull => null;

	public bool IsEnabled(LogLevel logLevel) => logLevel >= LogLevel.Information;

	public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
	{
		// Log and Lines share this lock, so a copy is never taken while an Add is part-way done.
		lock (lines)
			lines.Add(formatter(state, exception));
	}

	public void Dispose() { }
}
