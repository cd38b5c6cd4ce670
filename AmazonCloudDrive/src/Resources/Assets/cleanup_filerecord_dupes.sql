-- Removes the file records that stand twice, before the unique indexes on node_id and
-- local_path are made: of the records of one node, or of one local path, the oldest (lowest id)
-- stays. The sync root (::SYNC_ROOT_PATH::) always stays
delete from files
where root = 0
    and local_path is not '::SYNC_ROOT_PATH::'
    and node_id is not null
    and id not in (select min(id) from files where node_id is not null group by node_id);

delete from files
where root = 0
    and local_path is not '::SYNC_ROOT_PATH::'
    and local_path is not null
    and id not in (select min(id) from files where local_path is not null group by local_path)
